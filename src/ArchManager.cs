using UnityEngine;

/// <summary>
/// Pays for each arch the player passes, records it as the revive checkpoint and opens its gate.
/// </summary>
public class ArchManager : MonoBehaviour
{
    private GameManager gameManager;
    private PlayerMovement playerMovement;

    void Start()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (gameManager == null || playerMovement == null)
        {
            Debug.LogError("ArchManager missing GameManager or PlayerMovement!");
        }
    }

    public void OnArchPassed(ArchController arch, int archNumber, int gravitasReward, GameObject gate)
    {
        // The reward falls with the time since the last arch, so that time is read before
        // UpdateLastArch starts it again. The arch has already played its own pass sound.
        gameManager.AddArchGravitas(gravitasReward, playerMovement.GetTimeSinceLastArch());
        playerMovement.UpdateLastArch(arch.transform.position, arch.transform.eulerAngles.y);
        if (gate != null)
        {
            gate.SetActive(false);
        }
        Debug.Log($"Arch {archNumber} passed");
    }
}
