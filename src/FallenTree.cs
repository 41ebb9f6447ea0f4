/*
 * Sits on a fallen-tree obstacle and reacts to two kinds of contact. A solid collision with the
 * Player-tagged object costs chariot HP through the RaceManager, applies one impulse made of a
 * random sideways push, a backward drag and an upward bounce, asks the player to lean, and plays a
 * hit sound. None of that happens while Nitroats is active. A trigger entry by a Veruta-tagged
 * object awards 50 airborne gravitas through GameManager, plays the same sound and destroys both
 * the tree and that object. Start looks up the GameManager, the message pool and the player's
 * AudioSource once, and both handlers rely on those lookups.
 */
using UnityEngine;

public class FallenTree : MonoBehaviour
{
    [SerializeField] private float sideNudgeForce = 500f; // Sideways push to spin chariot, like a spill
    [SerializeField] private float forwardSlowFactor = 50f; // Forward drag, keeps momentum but stings
    [SerializeField] private float jumpForce = 300f; // Bounce out
    [SerializeField] private float damageAmount = 25f; // HP drain for collisions, tune to taste
    [SerializeField] private RaceManager raceManager; // Drag your RaceManager handle here
    [SerializeField] private AudioClip fallenTreeHitSound;

    /// <summary>
    /// The flag is set before the award. A second Veruta trigger that arrives before the deferred
    /// Destroy takes effect therefore cannot add gravitas again.
    /// </summary>
    private bool hasBeenHitByVeruta = false;
    private GameManager gameManager;
    private MessagePoolManager poolManager;
    /// <summary>
    /// The hit sound plays on the player's AudioSource rather than the tree's, so the clip is not
    /// cut off when the tree destroys itself after a Veruta hit.
    /// </summary>
    private AudioSource playerAudioSource;

    void Start()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();

        if (player != null)
        {
            playerAudioSource = player.GetComponent<AudioSource>();
        }

        if (gameManager == null || poolManager == null)
        {
            Debug.LogError("GameManager or MessagePoolManager not found!");
        }
        if (fallenTreeHitSound == null)
        {
            Debug.LogError("FallenTreeHitSound AudioClip not assigned!");
        }
        if (playerAudioSource == null)
        {
            Debug.LogError("Player AudioSource not found!");
        }
        if (raceManager == null)
        {
            Debug.LogError("RaceManager not found—assign in Inspector!");
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        Debug.Log($"Collision with: {collision.gameObject.name}, Tag: {collision.gameObject.tag}");

        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerMovement player = collision.gameObject.GetComponent<PlayerMovement>();
            Rigidbody playerRb = collision.gameObject.GetComponent<Rigidbody>();

            if (player != null && playerRb != null)
            {
                // Nitroats returns early, which skips damage, impulse, lean and sound together.
                if (player.IsNitroatsActive())
                {
                    Debug.Log("Player hit FallenTree during Nitroats - no damage applied");
                    return;
                }

                Debug.Log("Player hit FallenTree - applying damage, nudge, and jump");
                if (raceManager != null)
                {
                    // The cast truncates toward zero, so a damageAmount of 25.9 drains 25 HP.
                    raceManager.ReduceChariotHP((int)damageAmount, true); // Enable jarring for collision
                }

                // Sideways nudge (randomize left/right for variety)
                Vector3 nudgeDir = Vector3.Cross(player.transform.forward, Vector3.up).normalized;
                // Range(0, 2) on ints excludes the upper bound, so it yields 0 or 1. This picks +1
                // or -1 with equal odds. For forward (0,0,1), the cross product with up above is
                // (-1,0,0), so the nudge goes to -x or +x.
                float randomSide = Random.Range(0, 2) == 0 ? 1f : -1f; // 50% chance
                Vector3 sideNudge = nudgeDir * randomSide * sideNudgeForce;

                // Forward slow (scaled negative for drag)
                Vector3 slowForce = -player.transform.forward * forwardSlowFactor;

                // Upward jump
                Vector3 upForce = Vector3.up * jumpForce;

                // Apply combined impulse
                Vector3 totalForce = sideNudge + slowForce + upForce;
                // With the default values and forward (0,0,1), the total is (±500, 300, -50). As
                // an Impulse this is an instant momentum change, so a heavier Rigidbody is moved
                // less.
                playerRb.AddForce(totalForce, ForceMode.Impulse);

                // Call lean direction
                player.ApplyNudge();

                // Play collision sound
                if (playerAudioSource != null && fallenTreeHitSound != null)
                {
                    Debug.Log("Playing FallenTree hit sound for player collision");
                    playerAudioSource.PlayOneShot(fallenTreeHitSound);
                }
                else
                {
                    Debug.LogError("Player AudioSource or FallenTreeHitSound not assigned!");
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.Log($"Trigger entered by: {other.gameObject.name}, Tag: {other.tag}");
        // Player-tagged contacts never reach this branch; the Player path uses OnCollisionEnter.
        if (other.CompareTag("Veruta") && !hasBeenHitByVeruta)
        {
            hasBeenHitByVeruta = true;
            Debug.Log("Veruta hit FallenTree - awarding Gravitas and destroying");
            if (gameManager != null)
            {
                gameManager.AddAirborneGravitas(50);
            }
            if (playerAudioSource != null && fallenTreeHitSound != null)
            {
                Debug.Log("Playing FallenTree hit sound for Veruta hit");
                playerAudioSource.PlayOneShot(fallenTreeHitSound);
            }
            else
            {
                Debug.LogError("Player AudioSource or FallenTreeHitSound not assigned for Veruta hit!");
            }
            // Both objects are destroyed at the end of the frame, after the sound has started on
            // the player's AudioSource.
            Destroy(gameObject);
            Destroy(other.gameObject);
        }
    }
}
