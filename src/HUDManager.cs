/*
 * Shows the race state on screen and spends the player's consumables. Awake subscribes display
 * handlers to the static GameEvents, and Start finds the race objects and wires the buttons.
 * Wheel, Nitroats and revive counts live in PlayerPrefs; each use writes the new count and redraws
 * the labels. A revive popup freezes time until the player resumes through RaceManager and
 * PlayerMovement or leaves for the menu. The three end-of-race methods fill one shared panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Race HUD: shows what GameEvents publish, the consumable counts, boost messages, the revive
/// popup and the end-of-race panel, and spends wheels, Nitroats and revives.
/// </summary>
public class HUDManager : MonoBehaviour
{
    [SerializeField] private TMP_Text speedText;
    [SerializeField] private TMP_Text energyText;
    [SerializeField] private TMP_Text chariotHPText;
    [SerializeField] private TMP_Text runTimeText;
    [SerializeField] private TMP_Text gravitasText;
    [SerializeField] private TMP_Text offRoadText;
    [SerializeField] private TMP_Text verutaText;
    [SerializeField] private TMP_Text wheelsText;
    [SerializeField] private TMP_Text nitroatsText;
    [SerializeField] private TMP_Text revivesText;
    [SerializeField] private GameObject revivePopup;
    [SerializeField] private TMP_Text reviveMessageText;
    [SerializeField] private Button reviveButton;
    [SerializeField] private Button reviveMainMenuButton;
    [SerializeField] private GameObject endPanel;
    [SerializeField] private TMP_Text endTitleText;
    [SerializeField] private TMP_Text endDetailsText;
    [SerializeField] private Button endMainMenuButton;
    private const float BOOST_MESSAGE_DURATION = 2f;
    /// <summary>
    /// Vertical gap between stacked boost messages; with three active texts the newest sits at y =
    /// 200 - 50 * 2 = 100.
    /// </summary>
    private const float BOOST_MESSAGE_SPACING = 50f;
    private RaceManager raceManager;
    private PlayerMovement playerMovement;
    private GameManager gameManager;
    private MessagePoolManager poolManager;
    /// <summary>
    /// Both off-road events redraw one label, so the latest status and remaining time are kept
    /// here.
    /// </summary>
    private bool isOffRoad;
    private float offRoadTimeLeft;

    /// <summary>
    /// Subscribes in Awake so the first values the others publish in Start arrive. Static events
    /// outlive the scene, so OnDestroy must unsubscribe each one.
    /// </summary>
    void Awake()
    {
        GameEvents.OnGravitasChanged += HandleGravitasChanged;
        GameEvents.OnSpeedChanged += HandleSpeedChanged;
        GameEvents.OnEnergyChanged += HandleEnergyChanged;
        GameEvents.OnChariotHPChanged += HandleChariotHPChanged;
        GameEvents.OnRunTimeChanged += HandleRunTimeChanged;
        GameEvents.OnOffRoadStatusChanged += HandleOffRoadStatusChanged;
        GameEvents.OnOffRoadTimerChanged += HandleOffRoadTimerChanged;
        GameEvents.OnBoostMessage += ShowBoostMessage;
    }

    void Start()
    {
        raceManager = FindFirstObjectByType<RaceManager>();
        playerMovement = FindFirstObjectByType<PlayerMovement>();
        gameManager = FindFirstObjectByType<GameManager>();
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        // A missing reference is only logged; Start goes on, and later calls through that field
        // will fail.
        if (raceManager == null || playerMovement == null || gameManager == null || poolManager == null)
        {
            Debug.LogError("HUDManager missing references!");
        }

        // The popup and end panel start hidden, however the scene was saved.
        revivePopup.SetActive(false);
        endPanel.SetActive(false);
        reviveButton.onClick.AddListener(OnReviveClicked);
        reviveMainMenuButton.onClick.AddListener(OnMainMenuClicked);
        endMainMenuButton.onClick.AddListener(OnMainMenuClicked);
        // No event publishes the consumable counts, so they are drawn once here and after each
        // use.
        UpdateConsumableTexts();
    }

    void OnDestroy()
    {
        GameEvents.OnGravitasChanged -= HandleGravitasChanged;
        GameEvents.OnSpeedChanged -= HandleSpeedChanged;
        GameEvents.OnEnergyChanged -= HandleEnergyChanged;
        GameEvents.OnChariotHPChanged -= HandleChariotHPChanged;
        GameEvents.OnRunTimeChanged -= HandleRunTimeChanged;
        GameEvents.OnOffRoadStatusChanged -= HandleOffRoadStatusChanged;
        GameEvents.OnOffRoadTimerChanged -= HandleOffRoadTimerChanged;
        GameEvents.OnBoostMessage -= ShowBoostMessage;
    }

    private void HandleGravitasChanged(int gravitas) => gravitasText.text = $"Gravitas: {gravitas}";
    private void HandleSpeedChanged(float speed) => speedText.text = $"Speed: {speed:F1}";
    private void HandleEnergyChanged(float energy) => energyText.text = $"Energy: {energy:F0}";
    private void HandleChariotHPChanged(int hp) => chariotHPText.text = $"HP: {hp}";
    private void HandleRunTimeChanged(float time) => runTimeText.text = $"Time: {time:F1}s";

    private void HandleOffRoadStatusChanged(bool offRoad)
    {
        isOffRoad = offRoad;
        if (raceManager != null)
        {
            // When the status flips, the remaining time comes from RaceManager: a 5s limit with 2s
            // used shows 3.0s. Without RaceManager the previous value stays.
            offRoadTimeLeft = raceManager.GetMaxOffRoadTime() - raceManager.GetOffRoadTimer();
        }
        UpdateOffRoadText();
    }

    private void HandleOffRoadTimerChanged(float remainingTime)
    {
        offRoadTimeLeft = remainingTime;
        UpdateOffRoadText();
    }

    private void UpdateOffRoadText()
    {
        // The label is only hidden on the road, and its text is still rewritten.
        offRoadText.gameObject.SetActive(isOffRoad);
        // Negative time is clamped, so -0.3 shows as 0.0.
        offRoadText.text = $"Off road! Back to the road within {Mathf.Max(0f, offRoadTimeLeft):F1}s";
    }

    /// <summary>
    /// Counts are read under the store's keys, each 3 when unset.
    /// </summary>
    private void UpdateConsumableTexts()
    {
        // Veruta goes through the public UpdateVerutaText so other code can set that label
        // directly.
        UpdateVerutaText(PlayerPrefs.GetInt("VerutaCount", 3));
        wheelsText.text = $"Wheels: {PlayerPrefs.GetInt("WheelCount", 3)}";
        nitroatsText.text = $"Nitroats: {PlayerPrefs.GetInt("NitroatsCount", 3)}";
        revivesText.text = $"Revives: {PlayerPrefs.GetInt("RevivesCount", 3)}";
    }

    public void UpdateVerutaText(int count)
    {
        verutaText.text = $"Veruta: {count}";
    }

    /// <summary>
    /// Each message takes a pooled text placed below the ones already showing, fades over unscaled
    /// time (GameManager's fade) so it also runs while time is frozen, and then goes back to the pool.
    /// </summary>
    private void ShowBoostMessage(string message)
    {
        if (poolManager == null || gameManager == null) return;
        TMP_Text text = poolManager.GetBoostText();
        text.text = message;
        text.color = Color.white;
        text.fontSize = 36f;
        text.fontStyle = FontStyles.Normal;
        // The offset counts the active pooled texts, so a new message lands below the ones still
        // fading.
        text.rectTransform.anchoredPosition3D = new Vector3(0f, 200f - BOOST_MESSAGE_SPACING * (poolManager.GetActiveBoostCount() - 1), 0f);
        // The coroutine runs on this component, so it stops if the HUD is destroyed before the
        // fade ends.
        StartCoroutine(gameManager.FadeAndReturn(text, BOOST_MESSAGE_DURATION));
    }

    public void UseWheel()
    {
        int wheelCount = PlayerPrefs.GetInt("WheelCount", 3);
        if (wheelCount > 0)
        {
            wheelCount--;
            PlayerPrefs.SetInt("WheelCount", wheelCount);
            PlayerPrefs.Save();
            // Level 0 of the wheel upgrade repairs 10 HP.
            int repairValue = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetWheelsRepairValue() : 10;
            // A negative amount passed to ReduceChariotHP repairs, for example -10 at level 0.
            raceManager.ReduceChariotHP(-repairValue);
            playerMovement.PlayWheelRepairSound();
            UpdateConsumableTexts();
        }
        else
        {
            // With no wheels, nothing is spent and only a message is shown.
            GameEvents.RaiseBoostMessage("No Wheels left!");
        }
    }

    /// <summary>
    /// A Nitroats is spent only when the boost actually starts.
    /// </summary>
    public void UseNitroats()
    {
        int nitroatsCount = PlayerPrefs.GetInt("NitroatsCount", 3);
        if (nitroatsCount > 0)
        {
            // If the boost doesn't start, the count is not touched.
            if (playerMovement.ActivateNitroats())
            {
                // Writes the count read before activation minus one.
                PlayerPrefs.SetInt("NitroatsCount", nitroatsCount - 1);
                PlayerPrefs.Save();
                UpdateConsumableTexts();
            }
        }
        else
        {
            GameEvents.RaiseBoostMessage("No Nitroats left!");
        }
    }

    /// <summary>
    /// With a revive left, time freezes until the player chooses; without one the race is lost.
    /// </summary>
    public void TriggerRevivePopup(string message)
    {
        int revivesCount = PlayerPrefs.GetInt("RevivesCount", 3);
        if (revivesCount > 0)
        {
            reviveMessageText.text = $"{message}\nRevives left: {revivesCount}";
            revivePopup.SetActive(true);
            // A timeScale of 0 stops scaled time; the popup stays until one of its buttons is
            // clicked.
            Time.timeScale = 0f;
        }
        else
        {
            // Without a revive no popup opens and the race ends at once.
            raceManager.EndRaceNoRevives();
        }
    }

    public bool IsRevivePopupActive()
    {
        return revivePopup.activeSelf;
    }

    /// <summary>
    /// Spends a revive and resumes at the last arch passed with full HP.
    /// </summary>
    private void OnReviveClicked()
    {
        // The count isn't checked here; the popup only opens while it is above zero.
        PlayerPrefs.SetInt("RevivesCount", PlayerPrefs.GetInt("RevivesCount", 3) - 1);
        PlayerPrefs.Save();
        revivePopup.SetActive(false);
        // HP is restored to the saved maximum, 100 when unset.
        raceManager.ResumeRaceAfterRevive(PlayerPrefs.GetInt("MaxChariotHP", 100));
        playerMovement.ResetForRevive();
        UpdateConsumableTexts();
    }

    private void OnMainMenuClicked()
    {
        // If RaceManager refuses, the click does nothing and time stays as it was.
        if (raceManager.CanTransitionToMainMenu())
        {
            // timeScale survives the scene load, so it is reset first.
            Time.timeScale = 1f;
            SceneManager.LoadScene("MainMenu");
        }
    }

    public void EndRaceWithFinish(float runTime, float bestTime, int gravitas)
    {
        // bestTime is the best before this run, float.MaxValue when there was none.
        string best = runTime < bestTime
            ? (bestTime == float.MaxValue ? "New record!" : $"New record! Previous best: {bestTime:F2}s")
            : $"Best time: {bestTime:F2}s";
        ShowEndPanel("Race finished!", $"Time: {runTime:F2}s\n{best}\nGravitas earned: {gravitas}");
    }

    public void EndRaceByTimeLimit(float maxRunTime, int chariotHP)
    {
        // F0 rounds the limit, so 120.4 shows as 120s.
        ShowEndPanel("Time's up!", $"The {maxRunTime:F0}s limit has passed.\nChariot HP: {chariotHP}");
    }

    public void EndRaceNoRevives()
    {
        ShowEndPanel("Race lost!", "No revives left.");
    }

    /// <summary>
    /// Used by all three end paths; the panel alone doesn't stop time or load a scene.
    /// </summary>
    private void ShowEndPanel(string title, string details)
    {
        endTitleText.text = title;
        endDetailsText.text = details;
        endPanel.SetActive(true);
    }
}
