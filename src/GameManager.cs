/*
 * Tracks gravitas for the current run and a lifetime total kept in PlayerPrefs, and shows floating
 * "+N Gravitas" text above the player. Awake keeps a single instance and loads the saved total.
 * Start resolves the player, message pool, RaceManager and player AudioSource, publishes the
 * starting run value and subscribes to race end. Each add method raises both counters, saves at
 * once and publishes the run value through GameEvents. Feedback texts are borrowed from the pool,
 * faded by a coroutine and returned; when the race ends, texts still shown are returned at once.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class GameManager : MonoBehaviour
{
    private int totalGravitas;
    private int runGravitas;
    [SerializeField] private Transform playerTransform; // Reference to player
    [SerializeField] private RaceManager raceManager; // Reference to RaceManager
    private const float DISPLAY_DURATION = 2f; // Duration for message to fade
    private MessagePoolManager poolManager;
    private bool isRaceEnded;
    private AudioSource playerAudioSource; // Reference to player's AudioSource
    private static GameManager instance; // The copy that woke first

    void Awake()
    {
        // Extra copies destroy themselves before loading saved totals. The first copy to wake is
        // kept, so two copies waking in the same frame don't both remove themselves.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // The total carries over between sessions through PlayerPrefs, while the run count starts
        // again at zero for each instance that survives Awake.
        totalGravitas = PlayerPrefs.GetInt("TotalGravitas", 0);
        runGravitas = 0;
    }

    void Start()
    {
        if (playerTransform == null)
        {
            playerTransform = FindFirstObjectByType<PlayerMovement>().transform;
        }
        poolManager = FindFirstObjectByType<MessagePoolManager>();
        if (raceManager == null)
        {
            raceManager = FindFirstObjectByType<RaceManager>();
        }

        // Find player's AudioSource
        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();
        if (player != null)
        {
            playerAudioSource = player.GetComponent<AudioSource>();
        }

        if (playerTransform == null || poolManager == null || raceManager == null)
        {
            Debug.LogError("GameManager missing references!");
        }

        if (playerAudioSource == null)
        {
            Debug.LogError("Player AudioSource not found!");
        }

        // Publishing zero here resets any HUD listener to the new run's value.
        GameEvents.RaiseGravitasChanged(runGravitas);
        GameEvents.OnRaceEnded += HandleRaceEnded;
    }

    void OnDestroy()
    {
        GameEvents.OnRaceEnded -= HandleRaceEnded;
    }

    public void AddGravitas(int amount)
    {
        totalGravitas += amount;
        runGravitas += amount;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        // The total is saved on every award rather than only at race end.
        PlayerPrefs.Save();
        Debug.Log($"Added {amount} gravitas. Run: {runGravitas}, Total: {totalGravitas}");
        // isRaceEnded is only as fresh as the last HandleRaceEnded or AddArchGravitas call.
        if (!isRaceEnded) DisplayGravitasFeedback($"+{amount} Gravitas", Color.green, 0f);
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    public void AddAirborneGravitas(int amount)
    {
        totalGravitas += amount;
        runGravitas += amount;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        PlayerPrefs.Save();
        Debug.Log($"AddAirborneGravitas called with {amount}");
        // Unlike AddGravitas, this shows the feedback text even after the race has ended.
        DisplayGravitasFeedback($"+{amount} Gravitas", Color.green, 0f);
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    public void AddArchGravitas(int baseGravitas, float timeSinceLastArch, AudioClip sound = null)
    {
        // A gap of exactly zero gives the full base. Otherwise one point is lost per second,
        // floored, with 10 as the minimum. For example, base 50 after 12.7 s gives floor(37.3) =
        // 37, and after 45 s it gives floor(5) = 5, raised to 10.
        int gravitasGained = timeSinceLastArch == 0f ? baseGravitas : Mathf.Max(10, Mathf.FloorToInt(baseGravitas - timeSinceLastArch));
        totalGravitas += gravitasGained;
        runGravitas += gravitasGained;
        PlayerPrefs.SetInt("TotalGravitas", totalGravitas);
        PlayerPrefs.Save();
        // The flag is read straight from RaceManager, so the award text is suppressed even if the
        // race-end event has not arrived yet.
        isRaceEnded = raceManager != null && raceManager.IsRaceEnded();
        if (!isRaceEnded)
        {
            DisplayGravitasFeedback($"+{gravitasGained} Gravitas", Color.green, 0f);
            // Play it on the player's AudioSource
            if (playerAudioSource != null && sound != null)
            {
                Debug.Log("Playing arch pass sound");
                playerAudioSource.PlayOneShot(sound);
            }
            else
            {
                Debug.LogWarning("No AudioSource or sound assigned for arch pass!");
            }
        }
        else
        {
            Debug.Log("Race ended - skipping gravitas message display");
        }
        GameEvents.RaiseGravitasChanged(runGravitas);
    }

    /// <summary>
    /// Uses the same formula as AddArchGravitas but has no side effects, so a preview matches the
    /// amount that would be awarded.
    /// </summary>
    public int GetCurrentArchGravitas(int baseGravitas, float timeSinceLastArch)
    {
        if (timeSinceLastArch != 0f)
        {
            return Mathf.Max(10, Mathf.FloorToInt(baseGravitas - timeSinceLastArch));
        }
        return baseGravitas;
    }

    private void DisplayGravitasFeedback(string text, Color color, float yOffset)
    {
        Debug.Log("GameManager DisplayGravitasFeedback called");
        if (playerTransform == null || poolManager == null) return;
        TMP_Text feedbackText = poolManager.GetGravitasText();
        feedbackText.text = text;
        feedbackText.color = color;
        Vector3 worldPosition = playerTransform.position + new Vector3(0, 3f, 0);
        // The point is placed 3 units above the player and converted to screen pixels, because the
        // text's rect is positioned in screen space.
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
        // Only green text gets jitter, up to ±30 px sideways and ±20 px vertically, so stacked
        // awards do not land on the same spot. Every caller here passes green with a yOffset of 0.
        float offsetX = color == Color.green ? UnityEngine.Random.Range(-30f, 30f) : 0f;
        float offsetY = color == Color.green ? yOffset + UnityEngine.Random.Range(-20f, 20f) : yOffset;
        feedbackText.rectTransform.position = screenPosition + new Vector3(offsetX, offsetY, 0);
        StartCoroutine(FadeAndReturn(feedbackText, DISPLAY_DURATION));
    }

    public IEnumerator FadeAndReturn(TMP_Text text, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Unscaled time lets the fade run even when timeScale is 0. With the 2 s duration,
            // alpha is 0.5 after 1 s.
            elapsed += Time.unscaledDeltaTime;
            text.alpha = Mathf.Lerp(1f, 0f, elapsed / duration);
            yield return null;
        }
        poolManager.ReturnText(text);
    }

    private void HandleRaceEnded()
    {
        isRaceEnded = true;
        Debug.Log("Race ended event received in GameManager");
        if (poolManager != null)
        {
            foreach (var text in poolManager.GetGravitasPool())
            {
                // Texts currently on screen are active, and returning them removes them right away
                // instead of waiting for their fades to finish.
                if (text.gameObject.activeSelf)
                {
                    poolManager.ReturnText(text);
                    Debug.Log("Cleared active gravitas message");
                }
            }
        }
    }

    public int GetTotalGravitas() => totalGravitas;
    public int GetRunGravitas() => runGravitas;
    public MessagePoolManager GetMessagePoolManager() => poolManager;
}
