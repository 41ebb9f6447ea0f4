/*
 * Runs one race frame by frame. It counts run time, times how long the player stays off the road,
 * and watches chariot HP. Every change is published through GameEvents. A race can end in five
 * ways. Time limit, finish and no-revives all freeze play with Time.timeScale 0 and hand the end
 * screen to HUDManager. Off-road and HP loss only open the revive popup. ResumeRaceAfterRevive
 * clears the ended state so Update runs again.
 */
using UnityEngine;

public class RaceManager : MonoBehaviour
{
    [SerializeField]
    private float maxRunTime = 240f;
    [SerializeField]
    private float maxOffRoadTime = 5f;
    [SerializeField]
    private int maxChariotHP = 100;

    [SerializeField]
    private PlayerMovement playerMovement;
    [SerializeField]
    private HUDManager hudManager;
    [SerializeField]
    private GameManager gameManager;

    private float runTime = 0f;
    private int chariotHP = 100;
    private float offRoadTimer = 0f;
    private bool raceEnded = false;
    private bool allowMainMenuTransition = false; // Control main menu transition

    private void Start()
    {
        
        // A saved MaxChariotHP value replaces the inspector value. The inspector value is used
        // only when that key is absent.
        maxChariotHP = PlayerPrefs.GetInt("MaxChariotHP", maxChariotHP);
        chariotHP = maxChariotHP;

        runTime = 0f;
        offRoadTimer = 0f;
        raceEnded = false;
        allowMainMenuTransition = false; // Reset flag

        // References not set in the inspector are found in the scene. Update calls hudManager and
        // playerMovement without a null check.
        if (playerMovement == null)
        {
            playerMovement = Object.FindFirstObjectByType<PlayerMovement>();
        }

        if (hudManager == null)
        {
            hudManager = Object.FindFirstObjectByType<HUDManager>();
        }

        if (gameManager == null)
        {
            gameManager = Object.FindFirstObjectByType<GameManager>();
        }

        // Publish initial values
        GameEvents.RaiseRunTimeChanged(runTime);
        GameEvents.RaiseChariotHPChanged(chariotHP);
    }

    private void Update()
    {
        // While the revive popup is open, time and off-road tracking both stop, even though
        // off-road and HP endings never set raceEnded back to false themselves.
        if (raceEnded || hudManager.IsRevivePopupActive()) return;

        // Update run time
        float oldRunTime = runTime;
        runTime += Time.deltaTime;
        // When deltaTime is 0, for example at timeScale 0, runTime does not change and no event is
        // raised.
        if (runTime != oldRunTime)
        {
            GameEvents.RaiseRunTimeChanged(runTime);
        }

        // Check time limit
        if (runTime >= maxRunTime)
        {
            EndRaceByTimeLimit();
            return;
        }

        // Handle off-road timer
        if (playerMovement.IsOffRoad())
        {
            float oldOffRoadTimer = offRoadTimer;
            offRoadTimer += Time.deltaTime;
            if (offRoadTimer != oldOffRoadTimer)
            {
                // Publishes the seconds left, not the seconds spent. With a 5 s limit and 3.2 s
                // off-road, listeners get 1.8.
                GameEvents.RaiseOffRoadTimerChanged(maxOffRoadTime - offRoadTimer);
            }

            // This ending leaves timeScale unchanged. Play is held only by the popup check at the
            // top of Update.
            if (offRoadTimer >= maxOffRoadTime)
            {
                allowMainMenuTransition = true; // Allow transition for death by off-road timer
                hudManager.TriggerRevivePopup("You strayed too far from the road!");
                raceEnded = true;

                FindFirstObjectByType<PlayerMovement>()?.StopMovementSound();

                GameEvents.RaiseRaceEnded();
                return;
            }
        }
        else
        {
            float oldOffRoadTimer = offRoadTimer;
            // The timer drains back at the same rate instead of resetting. After 3 s off-road, the
            // player needs 3 s on the road to clear it.
            offRoadTimer = Mathf.Max(0f, offRoadTimer - Time.deltaTime);
            // The frame that reaches exactly 0 raises no event.
            if (offRoadTimer != oldOffRoadTimer && offRoadTimer > 0f)
            {
                GameEvents.RaiseOffRoadTimerChanged(maxOffRoadTime - offRoadTimer);
            }
        }

        // Check for player death
        if (chariotHP <= 0)
        {
            allowMainMenuTransition = true; // Allow transition for death by HP
            hudManager.TriggerRevivePopup("Your chariot has been destroyed!");
            raceEnded = true;
            FindFirstObjectByType<PlayerMovement>()?.StopMovementSound();
            GameEvents.RaiseRaceEnded();
            return;
        }
    }

    public void ReduceChariotHP(int damage, bool showMessage = true)
    {
        int oldHP = chariotHP;

        // Negative damage heals but is capped. For example, HP 90 with damage -20 gives 100.
        chariotHP = Mathf.Clamp(chariotHP - damage, 0, maxChariotHP);

        // Frame 1 of the stack is the caller of this method, so the log names the method that
        // dealt the damage.
        Debug.Log($"Chariot HP reduced by {damage} from {oldHP} to {chariotHP}. Caller: {new System.Diagnostics.StackFrame(1).GetMethod().DeclaringType.Name}.{new System.Diagnostics.StackFrame(1).GetMethod().Name}");

        GameEvents.RaiseChariotHPChanged(chariotHP);
        if (showMessage)
        {
            // A damage of 0 updates HP listeners but shows no message.
            if (damage > 0)
            {
                GameEvents.RaiseBoostMessage($"-{damage} HP!");
            }
            else if (damage < 0)
            {
                GameEvents.RaiseBoostMessage($"+{-damage} HP");
            }
        }
    }

    public void EndRaceWithFinish()
    {
        raceEnded = true;
        allowMainMenuTransition = true; // Allow transition for finishing the race
        Time.timeScale = 0f;

        FindFirstObjectByType<PlayerMovement>()?.StopMovementSound();

        // Defaults to float.MaxValue, so the first finish always sets a record. The old best, not
        // the new one, is passed to the HUD below.
        float bestTime = PlayerPrefs.GetFloat("BestTime_ViaLatina", float.MaxValue);
        if (runTime < bestTime)
        {
            PlayerPrefs.SetFloat("BestTime_ViaLatina", runTime);
            PlayerPrefs.Save();
            Debug.Log($"New best time: {runTime}s");
        }

        int gravitas = gameManager.GetRunGravitas();
        hudManager.EndRaceWithFinish(runTime, bestTime, gravitas);

        GameEvents.RaiseRaceEnded();
    }

    private void EndRaceByTimeLimit()
    {
        raceEnded = true;
        allowMainMenuTransition = true; // Allow transition for timeout
        Time.timeScale = 0f;
        hudManager.EndRaceByTimeLimit(maxRunTime, chariotHP);

        FindFirstObjectByType<PlayerMovement>()?.StopMovementSound();

        GameEvents.RaiseRaceEnded();
    }

    public void EndRaceNoRevives()
    {
        raceEnded = true;
        allowMainMenuTransition = true; // Allow transition for zero revives
        Time.timeScale = 0f;
        hudManager.EndRaceNoRevives();

        FindFirstObjectByType<PlayerMovement>()?.StopMovementSound();

        GameEvents.RaiseRaceEnded();
    }

    public void ResumeRaceAfterRevive(int newHP)
    {
        // Keeps runTime as it was. It gives the off-road limit back in full and undoes any
        // timeScale 0 set by another ending.
        chariotHP = Mathf.Clamp(newHP, 0, maxChariotHP);
        raceEnded = false;
        offRoadTimer = 0f;
        Time.timeScale = 1f;
        GameEvents.RaiseChariotHPChanged(chariotHP);
        GameEvents.RaiseOffRoadTimerChanged(maxOffRoadTime);
    }

    public float GetRunTime() => runTime;
    public int GetChariotHP() => chariotHP;
    public float GetOffRoadTimer() => offRoadTimer;
    public float GetMaxOffRoadTime() => maxOffRoadTime;
    public bool IsRaceEnded() => raceEnded;
    /// <summary>
    /// Becomes true on every ending and is not cleared by a revive.
    /// </summary>
    public bool CanTransitionToMainMenu() => allowMainMenuTransition;
    public float GetMaxRunTime() => maxRunTime;
}
