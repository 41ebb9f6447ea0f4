/*
 * Ends the race once, through the first RaceManager found, when a Player-tagged collider first
 * enters; later entries are ignored.
 */
using UnityEngine;

public class FinishLine : MonoBehaviour
{
    private bool hasBeenCrossed;

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasBeenCrossed)
        {
            hasBeenCrossed = true;
            var raceManager = FindFirstObjectByType<RaceManager>();
            raceManager.EndRaceWithFinish();
        }
    }
}
