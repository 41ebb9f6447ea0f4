/*
 * Drives a physics-bodied wagon back and forth along a list of waypoints while following the
 * terrain height, and reacts when the player or a log pile runs into it. Start places the wagon on
 * the terrain at the first waypoint and faces it toward the second. It also starts the horse
 * animations and the looping sound, and subscribes to chariot HP changes. Each FixedUpdate either
 * counts down a pause at an end of the route or calls MoveWagon, which steers, moves and picks the
 * next waypoint. A player hit costs HP through RaceManager and pushes the player aside, unless
 * PlayerMovement reports Nitroats active.
 */
using UnityEngine;

public class HayWagonController : MonoBehaviour
{
    [SerializeField] private float speed = 7.5f;
    [SerializeField] private float turnSpeed = 25f;
    /// <summary>
    /// Horizontal distance, ignoring height, within which the current waypoint counts as reached.
    /// At speed 7.5 and a 0.02 s physics step the wagon moves 0.15 per tick, well inside the
    /// default of 1.
    /// </summary>
    [SerializeField] private float waypointDistance = 1f;
    /// <summary>
    /// Seconds for which MoveWagon is skipped after the wagon reaches either end of the route.
    /// </summary>
    [SerializeField] private float turnDelay = 0.5f;
    [SerializeField] private Terrain terrain;
    [SerializeField] private Transform[] waypoints;
    [SerializeField] private Animator[] horseAnimators;
    [SerializeField] private AudioSource wagonSound;
    [SerializeField] private AudioClip wagonHitSound;
    [SerializeField] private float damageAmount = 25f;
    [SerializeField] private float bounceForce = 500f;
    /// <summary>
    /// Size of the backward impulse applied along the player's facing on a hit, alongside
    /// bounceForce sideways.
    /// </summary>
    [SerializeField] private float slowFactor = 50f;

    private Rigidbody rb;
    /// <summary>
    /// Index of the waypoint being steered toward; MoveWagon keeps it between 0 and
    /// waypoints.Length - 1 by reversing at both ends.
    /// </summary>
    private int currentWaypointIndex;
    private float turnTimer;
    private RaceManager raceManager;
    private PlayerMovement playerMovement;
    /// <summary>
    /// True steps through waypoint indices upward, false steps downward.
    /// </summary>
    private bool movingForward = true; // Start moving forward

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null) Debug.LogError("Rigidbody missing on HayWagon!");
        if (terrain == null) Debug.LogError("Terrain not assigned to HayWagon!");
        // Start and MoveWagon read waypoints[0] and waypoints[1] without checks, so this log only
        // reports the problem and does not stop those reads.
        if (waypoints.Length < 2) Debug.LogError("Need at least 2 waypoints for HayWagon!");
        if (horseAnimators.Length == 0) Debug.LogWarning("No horse Animators assigned–animations won’t play!");
        if (wagonSound == null) Debug.LogWarning("No AudioSource assigned–wagon sound won’t play!");
        if (wagonHitSound == null) Debug.LogWarning("WagonHitSound AudioClip not assigned!");

        raceManager = FindFirstObjectByType<RaceManager>();
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        if (raceManager == null) Debug.LogError("RaceManager not found!");
        if (playerMovement == null) Debug.LogError("PlayerMovement not found!");

        // Initial position
        Vector3 startPos = waypoints[0].position;
        // SampleHeight gives height relative to the terrain's origin, so the terrain's world Y is
        // added; the wagon sits 0.5 above the ground, the same offset MoveWagon keeps.
        float terrainHeight = terrain.SampleHeight(startPos) + terrain.transform.position.y;
        transform.position = new Vector3(startPos.x, terrainHeight + 0.5f, startPos.z);
        // Non-kinematic with continuous collision detection so the moving body registers contacts
        // with the player and log piles at speed.
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.constraints = RigidbodyConstraints.None;

        // Initial rotation toward waypoint 1 (index 1)
        Vector3 initialDir = (new Vector3(waypoints[1].position.x, transform.position.y, waypoints[1].position.z) - transform.position).normalized;
        transform.rotation = Quaternion.LookRotation(initialDir, Vector3.up);
        Debug.Log($"Initial Direction: {initialDir}, Rotation: {transform.rotation.eulerAngles}");

        // Start animations
        foreach (Animator horseAnimator in horseAnimators)
        {
            // Null entries in the animator array are skipped.
            if (horseAnimator != null)
            {
                horseAnimator.Play("Trot");
                horseAnimator.speed = 1f;
                Debug.Log($"Playing Trot on {horseAnimator.gameObject.name}");
            }
        }

        // Start wagon sound
        if (wagonSound != null)
        {
            wagonSound.Play();
            Debug.Log("Playing wagon sound");
        }

        // Stop sound at 0 HP
        GameEvents.OnChariotHPChanged += HandleChariotHPChanged;
    }

    /// <summary>
    /// Removes the handler added in Start so the static event stops calling into this destroyed
    /// wagon.
    /// </summary>
    void OnDestroy()
    {
        GameEvents.OnChariotHPChanged -= HandleChariotHPChanged;
    }

    /// <summary>
    /// While turnTimer is positive the wagon does no steering or moving, and the timer drops by one
    /// physics step per call, so a 0.5 turnDelay pauses for about 25 ticks at 0.02 s.
    /// </summary>
    void FixedUpdate()
    {
        if (turnTimer > 0f)
        {
            turnTimer -= Time.fixedDeltaTime;
            return;
        }

        MoveWagon();
    }

    /// <summary>
    /// Moves one physics step toward the current waypoint, turning gradually and easing its height
    /// toward the highest of four ground samples along the path. When it comes within
    /// waypointDistance, it advances the index in back-and-forth order.
    /// </summary>
    void MoveWagon()
    {
        Vector3 targetPosWithSameY = new Vector3(
            waypoints[currentWaypointIndex].position.x,
            transform.position.y,
            waypoints[currentWaypointIndex].position.z
        );
        // Using the wagon's own Y for the target keeps direction and movement horizontal; height
        // is handled separately below.
        Vector3 directionToWaypoint = (targetPosWithSameY - transform.position).normalized;

        // Move forward
        Vector3 movement = directionToWaypoint * speed * Time.fixedDeltaTime;

        // Rotate toward waypoint
        Quaternion targetDesiredRot = Quaternion.LookRotation(directionToWaypoint, Vector3.up);
        // Only the yaw of the look rotation is kept, so the wagon never pitches or rolls toward
        // the target; Slerp by fixedDeltaTime × turnSpeed (0.02 × 25 = 0.5) closes half the
        // remaining angle each tick.
        Quaternion targetFlatRot = Quaternion.Euler(0f, targetDesiredRot.eulerAngles.y, 0f);
        rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetFlatRot, Time.fixedDeltaTime * turnSpeed));

        // Adjust Y for terrain elevation (center, front, wheels)
        Vector3 nextPos = rb.position + movement;
        // Ground is sampled at the current position, halfway along this step, at the end of this
        // step and one step further ahead; the maximum keeps the wagon above the highest point
        // under its path.
        Vector3 midPos = rb.position + movement * 0.5f;
        Vector3 futurePos = nextPos + directionToWaypoint * speed * Time.fixedDeltaTime;
        float currentHeight = terrain.SampleHeight(rb.position) + terrain.transform.position.y;
        float midHeight = terrain.SampleHeight(midPos) + terrain.transform.position.y;
        float frontHeight = terrain.SampleHeight(nextPos) + terrain.transform.position.y;
        float futureHeight = terrain.SampleHeight(futurePos) + terrain.transform.position.y;
        float maxWheelHeight = Mathf.Max(currentHeight, midHeight, frontHeight, futureHeight) + 0.5f;
        // Each tick Y moves fixedDeltaTime × 5 of the way (0.1 at 0.02 s) toward that target,
        // smoothing climbs and drops.
        nextPos.y = Mathf.Lerp(rb.position.y, maxWheelHeight, Time.fixedDeltaTime * 5f);
        rb.MovePosition(nextPos);

        // Check waypoint
        if (Vector3.Distance(new Vector3(rb.position.x, 0f, rb.position.z), new Vector3(targetPosWithSameY.x, 0f, targetPosWithSameY.z)) < waypointDistance)
        {
            // Arrival is tested on X and Z only. Forward travel runs to the last index, then
            // reverses from Length - 2 so the end waypoint is not targeted twice, and backward
            // travel mirrors this from index 1. With 4 waypoints the targets go 0, 1, 2, 3, 2, 1,
            // 0, 1 and so on.
            if (movingForward)
            {
                currentWaypointIndex++;
                if (currentWaypointIndex >= waypoints.Length)
                {
                    movingForward = false;
                    currentWaypointIndex = waypoints.Length - 2; // Start reverse, skip last
                    Debug.Log($"Reached last waypoint, reversing - MovingForward: {movingForward}, Index: {currentWaypointIndex}");
                    // Clearing velocity and setting turnTimer hold the wagon at the end; once
                    // MoveWagon resumes, the Slerp swings it around toward the new target.
                    turnTimer = turnDelay;
                    rb.linearVelocity = Vector3.zero;
                }
            }
            else
            {
                currentWaypointIndex--;
                if (currentWaypointIndex < 0)
                {
                    movingForward = true;
                    currentWaypointIndex = 1; // Start forward, skip first
                    Debug.Log($"Reached first waypoint, reversing - MovingForward: {movingForward}, Index: {currentWaypointIndex}");
                    turnTimer = turnDelay;
                    rb.linearVelocity = Vector3.zero;
                }
            }
        }
    }

    /// <summary>
    /// A LogPile touched by the wagon is destroyed with no other effect. For the player, a hit
    /// during Nitroats does nothing; otherwise damageAmount, truncated to int (25 by default), goes
    /// to RaceManager before the push.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        // Destroy LogPile
        if (collision.gameObject.CompareTag("LogPile"))
        {
            Destroy(collision.gameObject);
            return;
        }

        // Player collision
        if (collision.gameObject.CompareTag("Player"))
        {
            // Components are read from the collided object, and nothing happens unless it has both
            // PlayerMovement and Rigidbody.
            PlayerMovement playerMovement = collision.gameObject.GetComponent<PlayerMovement>();
            Rigidbody playerRb = collision.gameObject.GetComponent<Rigidbody>();
            if (playerMovement != null && playerRb != null)
            {
                if (playerMovement.IsNitroatsActive())
                {
                    Debug.Log("Player hit HayWagon during Nitroats - no damage applied");
                    return;
                }

                Debug.Log("Player hit HayWagon - applying damage and bounce");
                if (raceManager != null)
                {
                    raceManager.ReduceChariotHP((int)damageAmount, true);
                }

                // Bounce: random left/right, forward slow
                Vector3 sideForce = Vector3.Cross(playerMovement.transform.forward, Vector3.up).normalized;
                float sign = Random.Range(0, 2) == 0 ? 1f : -1f; // Random left or right
                // With the defaults the impulse is 500 to one side and 50 backward along the
                // player's facing.
                Vector3 forceToApply = sideForce * sign * bounceForce - playerMovement.transform.forward * slowFactor;
                playerRb.AddForce(forceToApply, ForceMode.Impulse);
                playerMovement.ApplyNudge();

                // Play hit sound
                AudioSource playerAudioSource = playerMovement.GetComponent<AudioSource>();
                if (playerAudioSource != null && wagonHitSound != null)
                {
                    Debug.Log("Playing HayWagon hit sound");
                    playerAudioSource.PlayOneShot(wagonHitSound);
                }
                else
                {
                    Debug.LogWarning("Player AudioSource or WagonHitSound not found!");
                }
            }
        }
    }

    /// <summary>
    /// Stops the wagon loop once chariot HP reaches zero or below; OnPlayerRevive starts it again.
    /// </summary>
    void HandleChariotHPChanged(int hp)
    {
        if (hp <= 0 && wagonSound != null && wagonSound.isPlaying)
        {
            Debug.Log("Player HP at 0 - stopping wagon sound");
            wagonSound.Stop();
        }
    }

    /// <summary>
    /// Plays only when the loop is not already running, so repeated calls don't restart the clip.
    /// </summary>
    public void OnPlayerRevive()
    {
        if (wagonSound != null && !wagonSound.isPlaying)
        {
            Debug.Log("Player revived - restarting wagon sound");
            wagonSound.Play();
        }
    }

    /// <summary>
    /// Reports the Rigidbody's linear velocity magnitude, not the configured speed field.
    /// </summary>
    public float GetCurrentSpeed()
    {
        return rb.linearVelocity.magnitude;
    }
}
