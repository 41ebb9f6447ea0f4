/*
 * Obstacle that reacts the first time the player or a thrown Veruta enters its trigger, then
 * destroys itself. When the player hits it without Nitroats active, it lowers the player's speed,
 * pushes it sideways and back, costs 25 chariot HP through RaceManager and plays a sound on the
 * player's AudioSource. When a Veruta hits it, it awards 50 airborne Gravitas through GameManager
 * and destroys the Veruta as well. GameManager and the player's AudioSource are found once in
 * Start.
 */
using UnityEngine;

public class LogPile : MonoBehaviour
{
    [SerializeField] private float sideNudgeForce = 500f;
    [SerializeField] private float forwardSlowFactor = 50f;
    [SerializeField] private RaceManager raceManager;
    [SerializeField] private AudioClip logPileHitSound;
    /// <summary>
    /// Set on the first qualifying contact so a second trigger before Destroy takes effect cannot
    /// apply the effect twice.
    /// </summary>
    private bool hasBeenHit;
    private GameManager gameManager;
    private MessagePoolManager poolManager;
    private AudioSource playerAudioSource;

    void Start()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        PlayerMovement playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (playerMovement != null)
        {
            // The hit sound is played on the player's AudioSource so it keeps playing after this
            // pile is destroyed straight after starting it.
            playerAudioSource = playerMovement.GetComponent<AudioSource>();
            Debug.Log($"Player AudioSource found: {playerAudioSource != null}");
        }
        Debug.Log($"LogPile Start - raceManager: {(raceManager != null ? "Assigned" : "Null")}, gameManager: {(gameManager != null ? "Assigned" : "Null")}, poolManager: {(poolManager != null ? "Assigned" : "Null")}, logPileHitSound: {(logPileHitSound != null ? "Assigned" : "Null")}");
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.Log($"LogPile Trigger - Hit by: {other.gameObject.name}, Tag: {other.tag}");
        if (other.CompareTag("Player") && !hasBeenHit)
        {
            // Set before the Nitroats check, so a pile touched during Nitroats is spent and stays
            // in place without damaging the player later.
            hasBeenHit = true;
            PlayerMovement playerMovement = other.GetComponent<PlayerMovement>();
            Rigidbody playerRb = other.GetComponent<Rigidbody>();
            if (playerMovement != null && playerRb != null)
            {
                if (playerMovement.IsNitroatsActive())
                {
                    Debug.Log("Player hit LogPile during Nitroats - no damage applied");
                    return; // Skip damage and nudge
                }

                Debug.Log("Player hit LogPile - reducing HP and nudging");
                float originalSpeed = playerMovement.GetCurrentSpeed();
                // Speed drops by 5 but not below the player's minimum; 12 becomes 7, while 6 with
                // a minimum of 4 becomes 4.
                float reducedSpeed = Mathf.Max(playerMovement.GetMinSpeed(), originalSpeed - 5f);
                playerMovement.SetCurrentSpeed(reducedSpeed);
                Debug.Log($"Log pile hit! Speed reduced from {originalSpeed} to {reducedSpeed}");

                // Same push as the hay wagon: a random side of the player's facing at
                // sideNudgeForce, minus forwardSlowFactor along the facing, applied as an impulse.
                Vector3 sideForce = Vector3.Cross(playerMovement.transform.forward, Vector3.up).normalized;
                float sign = Random.Range(0, 2) == 0 ? 1f : -1f;
                Vector3 forceToApply = sideForce * sign * sideNudgeForce - playerMovement.transform.forward * forwardSlowFactor;
                playerRb.AddForce(forceToApply, ForceMode.Impulse);
                playerMovement.ApplyNudge();
                if (raceManager != null)
                {
                    raceManager.ReduceChariotHP(25, true);
                }
                else
                {
                    Debug.LogError("raceManager is null - cannot reduce HP!");
                }

                if (playerAudioSource != null && logPileHitSound != null)
                {
                    Debug.Log("Playing LogPile hit sound for player collision");
                    playerAudioSource.PlayOneShot(logPileHitSound);
                }
                else
                {
                    Debug.LogError("Player AudioSource or LogPileHitSound not assigned!");
                }

                // Destroyed only on this damage path; if the player lacks PlayerMovement or
                // Rigidbody, hasBeenHit is already set and the pile stays but no longer reacts.
                Destroy(gameObject);
            }
            else
            {
                Debug.LogError($"Player components missing - PlayerMovement: {playerMovement != null}, Rigidbody: {playerRb != null}");
            }
        }
        else if (other.CompareTag("Veruta") && !hasBeenHit)
        {
            hasBeenHit = true;
            Debug.Log("Veruta hit LogPile - awarding Gravitas");

            if (gameManager != null)
            {
                gameManager.AddAirborneGravitas(50);
            }
            else
            {
                Debug.LogError("gameManager is null - cannot award Gravitas!");
            }

            if (playerAudioSource != null && logPileHitSound != null)
            {
                Debug.Log("Playing LogPile hit sound for Veruta hit");
                playerAudioSource.PlayOneShot(logPileHitSound);
            }
            else
            {
                Debug.LogError("Player AudioSource or LogPileHitSound not assigned for Veruta hit!");
            }

            Destroy(gameObject); // Destroy LogPile
            // The Veruta is used up by the hit along with the pile.
            Destroy(other.gameObject); // Destroy Veruta
        }
        else
        {
            Debug.Log($"Unexpected trigger by: {other.gameObject.name}, Tag: {other.tag} - ignored");
        }
    }
}
