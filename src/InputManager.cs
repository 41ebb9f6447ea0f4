/*
 * Turns R, N and Space presses into calls on HUDManager (UseWheel, UseNitroats) and PlayerMovement
 * (ThrowVeruta). These calls are blocked while PauseManager reports paused or HUDManager shows its
 * revive popup. Each key has its own cooldown in unscaled time, and a static instance field keeps
 * only the first InputManager component active.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    [SerializeField] private HUDManager hudManager;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PauseManager pauseManager;
    /// <summary>
    /// The first InputManager to wake; later ones remove themselves in Awake.
    /// </summary>
    private static InputManager instance;
    /// <summary>
    /// Minimum seconds between accepted presses of the same key.
    /// </summary>
    private float inputCooldown = 0.5f;
    /// <summary>
    /// Starting at -1 lets the first press pass the cooldown check at any time from 0 on, since -1
    /// + 0.5 is below zero.
    /// </summary>
    private float lastRInputTime = -1f;
    private float lastNInputTime = -1f;
    private float lastSpaceInputTime = -1f;
    private bool isProcessingInput = false;
    private int frameCount = 0;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogWarning($"Duplicate InputManager on {gameObject.name}, destroying this instance.");
            // Destroys only this component, leaving its GameObject in place.
            Destroy(this);
            return;
        }
        instance = this;
        Debug.Log($"InputManager initialized on {gameObject.name}, instance count: 1");
    }

    void Start()
    {
        // Inspector references take priority; only missing ones are looked up in the scene.
        if (hudManager == null)
        {
            hudManager = FindFirstObjectByType<HUDManager>();
        }
        if (playerMovement == null)
        {
            playerMovement = FindFirstObjectByType<PlayerMovement>();
        }
        if (pauseManager == null)
        {
            pauseManager = FindFirstObjectByType<PauseManager>();
        }
        if (hudManager == null)
        {
            Debug.LogError("HUDManager not found!");
        }
        if (playerMovement == null)
        {
            Debug.LogError("PlayerMovement not found!");
        }
        if (pauseManager == null)
        {
            Debug.LogError("PauseManager not found!");
        }
    }

    void Update()
    {
        frameCount++;
        // Pause is checked first, so no key is handled while time is stopped.
        if (pauseManager != null && pauseManager.IsPaused())
        {
            Debug.Log($"Frame {frameCount}: Input blocked: Game is paused");
            return;
        }
        if (hudManager != null && hudManager.IsRevivePopupActive())
        {
            Debug.Log($"Frame {frameCount}: Input blocked: Revive popup active");
            return;
        }
        if (isProcessingInput)
        {
            Debug.Log($"Frame {frameCount}: Input blocked: Already processing input");
            return;
        }

        isProcessingInput = true;
        try
        {
            // Unscaled time keeps cooldowns counting while timeScale is 0. If R was accepted at
            // 3.0, a press at 3.4 is ignored and one at 3.5 passes.
            if (Input.GetKeyDown(KeyCode.R) && Time.unscaledTime >= lastRInputTime + inputCooldown)
            {
                Debug.Log($"Frame {frameCount}: R key pressed at {Time.unscaledTime}, lastRInputTime: {lastRInputTime}");
                hudManager.UseWheel();
                lastRInputTime = Time.unscaledTime;
            }
            if (Input.GetKeyDown(KeyCode.N) && Time.unscaledTime >= lastNInputTime + inputCooldown)
            {
                Debug.Log($"Frame {frameCount}: N key pressed at {Time.unscaledTime}, lastNInputTime: {lastNInputTime}");
                hudManager.UseNitroats();
                lastNInputTime = Time.unscaledTime;
            }
            if (Input.GetKeyDown(KeyCode.Space) && Time.unscaledTime >= lastSpaceInputTime + inputCooldown)
            {
                Debug.Log($"Frame {frameCount}: Space pressed at {Time.unscaledTime}, lastSpaceInputTime: {lastSpaceInputTime}");
                playerMovement.ThrowVeruta();
                lastSpaceInputTime = Time.unscaledTime;
            }
        }
        finally
        {
            // Cleared even if a call above throws, so later frames are not blocked.
            isProcessingInput = false;
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static field, so destroying a duplicate leaves
        // the original registered.
        if (instance == this)
        {
            instance = null;
            Debug.Log($"InputManager destroyed on {gameObject.name}, instance count: 0");
        }
    }
}
