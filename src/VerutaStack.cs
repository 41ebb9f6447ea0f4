/*
 * A pickup that reacts when an object tagged Player enters its trigger. It plays the player's
 * veruta fire sound, adds verutaReward to the veruta count stored in PlayerPrefs, raises a boost
 * message, updates the HUD and destroys itself.
 */
using UnityEngine;

public class VerutaStack : MonoBehaviour
{
    [SerializeField] private int verutaReward = 3;
    private PlayerMovement playerMovement;
    private HUDManager hudManager;

    void Start()
    {
        // Looked up once in Start. OnTriggerEnter then takes both the AudioSource and the sound
        // clip from this PlayerMovement.
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        hudManager = FindFirstObjectByType<HUDManager>();
        if (playerMovement == null)
            Debug.LogError("PlayerMovement not found for VerutaStack!");
        if (hudManager == null)
            Debug.LogError("HUDManager not found for VerutaStack!");
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Player collected VerutaStack");
            AudioSource audioSource = playerMovement.GetComponent<AudioSource>();
            AudioClip verutaFireSound = playerMovement.GetVerutaFireSound();
            if (audioSource != null && verutaFireSound != null)
            {
                Debug.Log("Playing Veruta firing sound for VerutaStack collection");
                audioSource.PlayOneShot(verutaFireSound);
            }
            else
            {
                Debug.LogError("Player AudioSource or VerutaFireSound not assigned for VerutaStack!");
            }
            // A missing key counts as 3, so a first pickup with the default reward of 3 stores 6.
            int verutaCount = PlayerPrefs.GetInt("VerutaCount", 3);
            verutaCount += verutaReward;
            PlayerPrefs.SetInt("VerutaCount", verutaCount);
            // The message uses the reward, not the new total, for example "+3 Veruta".
            GameEvents.RaiseBoostMessage($"+{verutaReward} Veruta");
            if (hudManager != null)
                hudManager.UpdateVerutaText(verutaCount);
            // Destroying the pickup right after crediting it keeps it from being collected a
            // second time.
            Destroy(gameObject);
        }
    }
}
