/*
 * Pauses and resumes the game by setting Time.timeScale to 0 or 1 and showing a pause panel. A
 * confirmation panel sits between the main-menu button and loading the MainMenu scene. Escape
 * toggles pause, and while the confirmation is open it returns to the pause panel instead. Other
 * scripts read isPaused through IsPaused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private TMP_Text pauseTitleText;
    [SerializeField] private GameObject confirmationPanel;
    [SerializeField] private TMP_Text warningText;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button confirmButton;
    private bool isPaused;

    /// <summary>
    /// Both panels start hidden and the titles are set from code, replacing the scene text; the
    /// button listeners are added here.
    /// </summary>
    void Start()
    {
        if (pausePanel != null) pausePanel.SetActive(false);
        if (confirmationPanel != null) confirmationPanel.SetActive(false);

        if (pauseTitleText != null) pauseTitleText.text = "Paused";
        if (warningText != null) warningText.text = "Warning: All progress will be lost if you return to the main menu.";

        if (resumeButton != null) resumeButton.onClick.AddListener(ResumeGame);
        if (mainMenuButton != null) mainMenuButton.onClick.AddListener(ShowConfirmation);
        if (cancelButton != null) cancelButton.onClick.AddListener(CancelExit);
        if (confirmButton != null) confirmButton.onClick.AddListener(ConfirmExit);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isPaused)
            {
                // Escape acts as a back key, going from confirmation to pause panel and from pause
                // panel to the running game.
                if (confirmationPanel != null && confirmationPanel.activeSelf)
                {
                    CancelExit(); // Go back to pause panel
                }
                else
                {
                    ResumeGame(); // Resume from pause panel
                }
            }
            else
            {
                PauseGame(); // Pause game
            }
        }
    }

    public void PauseGame()
    {
        isPaused = true;
        // A timeScale of 0 stops scaled time and FixedUpdate, freezing physics-driven objects;
        // InputManager uses unscaled time and checks IsPaused instead.
        Time.timeScale = 0f;
        if (pausePanel != null) pausePanel.SetActive(true);
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;
        if (pausePanel != null) pausePanel.SetActive(false);
        // Hiding the confirmation too keeps it from staying open over a running game.
        if (confirmationPanel != null) confirmationPanel.SetActive(false);
    }

    public void TogglePause()
    {
        if (isPaused)
            ResumeGame();
        else
            PauseGame();
    }

    /// <summary>
    /// isPaused stays true while the confirmation is shown, so the game remains stopped.
    /// </summary>
    private void ShowConfirmation()
    {
        if (confirmationPanel != null) confirmationPanel.SetActive(true);
        if (pausePanel != null) pausePanel.SetActive(false);
    }

    private void CancelExit()
    {
        if (confirmationPanel != null) confirmationPanel.SetActive(false);
        if (pausePanel != null) pausePanel.SetActive(true);
    }

    private void ConfirmExit()
    {
        // timeScale carries over across scene loads, so it is reset to 1 first to keep the menu
        // from starting frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }

    public bool IsPaused()
    {
        return isPaused;
    }
}
