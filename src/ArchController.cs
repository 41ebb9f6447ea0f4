/*
 * Pays a Gravitas reward once, when the player enters the arch's trigger, by handing the pass to
 * ArchManager. Until then it refreshes a label each frame with what GameManager would pay now.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// A regular arch: a trigger the chariot drives through once, paid through the arch manager.
/// Until it is passed, the optional reward text shows what it would pay now.
/// </summary>
public class ArchController : MonoBehaviour
{
    [SerializeField] protected int archNumber;
    [SerializeField] protected int gravitasReward = 50;
    [SerializeField] protected AudioClip archPassSound;
    [SerializeField] protected GameObject gate;
    [SerializeField] protected ArchManager archManager;
    [SerializeField] private TMP_Text rewardText;
    /// <summary>
    /// This is set on the first player entry and never cleared, so an arch pays only once.
    /// </summary>
    protected bool hasBeenPassed;
    private GameManager gameManager;
    private PlayerMovement playerMovement;

    void Start()
    {
        if (archManager == null)
        {
            archManager = FindFirstObjectByType<ArchManager>();
        }
        gameManager = FindFirstObjectByType<GameManager>();
        playerMovement = FindFirstObjectByType<PlayerMovement>();
    }

    void Update()
    {
        if (rewardText == null || gameManager == null || playerMovement == null) return;
        rewardText.gameObject.SetActive(!hasBeenPassed);
        if (!hasBeenPassed)
        {
            // The amount depends on the player's time since the last arch, so the label changes as
            // the player drives.
            int reward = gameManager.GetCurrentArchGravitas(GetGravitasReward(), playerMovement.GetTimeSinceLastArch());
            rewardText.text = $"Arch {archNumber}: {reward} Gravitas";
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasBeenPassed)
        {
            // The arch is marked before the sound and the manager call, so any repeated entry is
            // ignored.
            hasBeenPassed = true;
            if (archPassSound != null)
            {
                var audioSource = GetComponent<AudioSource>();
                if (audioSource != null)
                    audioSource.PlayOneShot(archPassSound);
                else
                    Debug.LogWarning($"Arch {archNumber} is missing an AudioSource for the pass sound.");
            }

            Debug.Log($"Trigger entered for Arch {archNumber}");
            archManager.OnArchPassed(this, archNumber, GetGravitasReward(), gate);
        }
    }

    /// <summary>
    /// A subclass override changes both the shown and the paid amount.
    /// </summary>
    public virtual int GetGravitasReward()
    {
        return gravitasReward;
    }
}
