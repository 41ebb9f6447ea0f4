using UnityEngine;

public class FinishArchController : ArchController
{
    [SerializeField] private int finishGravitasBonus = 50; // Inspector field for finish bonus
    private bool hasTriggeredFinish;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasBeenPassed)
        {
            hasBeenPassed = true;
            // Play sound
            if (archPassSound != null)
            {
                var audioSource = GetComponent<AudioSource>();
                if (audioSource != null)
                    audioSource.PlayOneShot(archPassSound);
                else
                    Debug.LogWarning("Finish Arch is missing an AudioSource for the pass sound.");
            }

            Debug.Log($"Trigger entered for Finish Arch {archNumber}");
            // Report to the arch manager happens before ending the race, so the finish reward is
            // counted first.
            archManager.OnArchPassed(this, archNumber, GetGravitasReward(), null); // No gate for finish arch
            // Looks redundant because hasBeenPassed already guards this. It keeps
            // EndRaceWithFinish to a single call.
            if (!hasTriggeredFinish)
            {
                hasTriggeredFinish = true;
                // Throws if the scene has no RaceManager.
                var raceManager = FindFirstObjectByType<RaceManager>();
                raceManager.EndRaceWithFinish();
            }
        }
    }

    // Override GetGravitasReward to include gravitasReward and finishGravitasBonus
    public override int GetGravitasReward()
    {
        // Finish reward is the normal arch reward plus the bonus, for example 50 + 50 = 100 with
        // default values.
        return gravitasReward + finishGravitasBonus;
    }

    // Optional getter for finishGravitasBonus (in case other scripts need it)
    public int GetFinishGravitasBonus()
    {
        return finishGravitasBonus;
    }
}
