/*
 * Drives the main-menu canvas as a set of mutually exclusive panels. Awake wires the buttons to
 * handlers, sets the panel titles and transparent panel colours, and opens the main menu. Each
 * Show method activates one panel, deactivates all the others and redraws the Gravitas and Denarii
 * labels, some of them after calling CurrencyManager.LoadCurrency. Purchases and the Banker
 * conversion spend Gravitas through CurrencyManager and store consumable counts in PlayerPrefs.
 * Chariot skins are picked in a grid built from CosmeticsManager's list and held in
 * selectedSkinIndex until confirmed into PlayerPrefs. Update handles debug keys, a message
 * countdown and the Banker button state each frame, and choosing Via Latina replaces the menu with
 * the ViaLatina scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Any serialized reference below may be left empty in the Inspector. Most uses are wrapped in a
/// null check, so a missing element is skipped instead of throwing.
/// </summary>
public class UIManager : MonoBehaviour
{
    // Main Menu Elements
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Button storeButton;
    [SerializeField] private Button accountButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button competitionButton;
    [SerializeField] private Button buttonAppearance;
    [SerializeField] private Image panelMain;
    [SerializeField] private TMP_Text gravitasText;
    [SerializeField] private TMP_Text denariiText;

    // Settings Panel
    [SerializeField] private Image panelSettings;
    [SerializeField] private TMP_Text titleSettingsText;
    [SerializeField] private Button buttonAudio;
    [SerializeField] private Button buttonGraphics;
    [SerializeField] private Button buttonBack;

    // Store Panel
    [SerializeField] private Image panelStore;
    [SerializeField] private TMP_Text titleStoreText;
    [SerializeField] private Button buttonChariots;
    [SerializeField] private Button buttonUpgrades;
    [SerializeField] private Button buttonConsumables;
    [SerializeField] private Button buttonStoreBack;
    [SerializeField] private Button buttonBanker;
    /// <summary>
    /// UpgradesPanel has its own Show, Hide and UpdateUI. It has no Image field here, so Awake
    /// fetches the Image from the same GameObject to tint it.
    /// </summary>
    [SerializeField] private UpgradesPanel upgradesPanel;

    // Consumables Panel
    [SerializeField] private Image panelConsumables;
    [SerializeField] private TMP_Text titleConsumablesText;
    [SerializeField] private TMP_Text nitroatsText;
    [SerializeField] private Button nitroatsBuyButton;
    [SerializeField] private TMP_Text wheelsText;
    [SerializeField] private Button wheelsBuyButton;
    [SerializeField] private TMP_Text verutaText;
    [SerializeField] private Button verutaBuyButton;
    [SerializeField] private TMP_Text revivesText;
    [SerializeField] private Button revivesBuyButton;
    [SerializeField] private Button consumablesBackButton;
    /// <summary>
    /// Update hides this message once messageDisplayTimer counts down to zero.
    /// </summary>
    [SerializeField] private TMP_Text consumablesMessage;
    [SerializeField] private Button closeFundsButton;

    // Account Panel
    [SerializeField] private Image panelAccount;
    [SerializeField] private TMP_Text titleAccountText;
    [SerializeField] private Button buttonLogin;
    [SerializeField] private Button buttonProfile;
    [SerializeField] private Button buttonAccountBack;

    // Competition Panel
    [SerializeField] private Image panelCompetition;
    [SerializeField] private TMP_Text titleCompetitionText;
    [SerializeField] private Button buttonLeaderboard;
    [SerializeField] private Button buttonEvents;
    [SerializeField] private Button buttonCompetitionBack;

    // Course Selection Panel
    [SerializeField] private Image panelCourseSelection;
    [SerializeField] private Button buttonViaLatina;
    [SerializeField] private Button buttonCourseBack;

    // Banker Panel
    [SerializeField] private Image panelBanker;
    [SerializeField] private TMP_Text titleBankerText;
    [SerializeField] private Button buttonBankerBack;
    [SerializeField] private Button buttonConvert;
    [SerializeField] private Button buttonPurchase;
    [SerializeField] private Image panelConvertWarning;
    [SerializeField] private TMP_Text convertWarningText;
    [SerializeField] private Button buttonYesConvert;
    [SerializeField] private Button buttonCancel;
    /// <summary>
    /// Fixed exchange rate that the Inspector cannot change. Each confirmed conversion spends 1000
    /// Gravitas and adds 10 Denarii. UpdateBankerUI also uses gravitasToConvert as the balance
    /// needed to enable the Convert button.
    /// </summary>
    private int gravitasToConvert = 1000;
    private int denariiPerConversion = 10;

    // Appearance Panel
    [SerializeField] private Image panelAppearance;
    [SerializeField] private Button buttonChariotSkin;
    [SerializeField] private Button buttonAvatarSkin;
    [SerializeField] private Button buttonHorsesSkin;
    [SerializeField] private Button buttonAppearanceBack;

    // Chariot Appearance Panel
    [SerializeField] private Image panelChariotAppearance;
    [SerializeField] private TMP_Text chariotAppearanceText;
    [SerializeField] private Button buttonChariotChangeAppearance;
    [SerializeField] private Button buttonChariotAppearanceBack;
    /// <summary>
    /// Parent of the generated skin buttons. Child order is the cosmetic index order, which
    /// RefreshChariotAppearanceButtons relies on.
    /// </summary>
    [SerializeField] private Transform skinGrid;
    /// <summary>
    /// One copy is instantiated per chariot skin. Its root must carry a Button, and a TMP_Text
    /// anywhere among its children, if present, receives the skin name.
    /// </summary>
    [SerializeField] private GameObject skinButtonPrefab;

    // Specific elements to toggle for ViaLatina
    [SerializeField] private GameObject panelBackground;
    [SerializeField] private GameObject textMainTitle;
    [SerializeField] private GameObject textGravitas;
    [SerializeField] private GameObject textDenarii;
    [SerializeField] private GameObject imageFiefdomLogo;
    /// <summary>
    /// Destroyed one frame after Via Latina is chosen, just before the ViaLatina scene is loaded.
    /// </summary>
    [SerializeField] private GameObject mainMenuCanvas;

    /// <summary>
    /// Seconds left before consumablesMessage is hidden. Zero or less means no countdown is
    /// running.
    /// </summary>
    private float messageDisplayTimer = 0f;
    /// <summary>
    /// Re-entry guard for TryPurchaseConsumable. It is set on entry and cleared on exit.
    /// </summary>
    private bool isPurchasing = false;
    /// <summary>
    /// Skin chosen in the grid but not yet confirmed. It is seeded from the saved ChariotSkinIndex
    /// each time the chariot appearance panel opens, and only the confirm button writes it back.
    /// </summary>
    private int selectedSkinIndex = 0;

    /// <summary>
    /// Runs once when the component loads, before any Start, so the panels are in place before the
    /// first frame is drawn. Listener wiring and the title, colour and first-panel setup are two
    /// separate blocks with different guards.
    /// </summary>
    private void Awake()
    {
        // All seven main-menu buttons must be assigned. If any one is missing, no listener is
        // added at all, including those for the sub-panel buttons inside this block, and only an
        // error is logged.
        if (playButton != null && quitButton != null && storeButton != null && accountButton != null && settingsButton != null && competitionButton != null && buttonAppearance != null)
        {
            // RemoveAllListeners drops only listeners added from script. A listener set up in the
            // Inspector is persistent, stays in place and still fires alongside the handler added
            // below.
            playButton.onClick.RemoveAllListeners();
            quitButton.onClick.RemoveAllListeners();
            storeButton.onClick.RemoveAllListeners();
            accountButton.onClick.RemoveAllListeners();
            settingsButton.onClick.RemoveAllListeners();
            competitionButton.onClick.RemoveAllListeners();
            buttonAppearance.onClick.RemoveAllListeners();

            playButton.onClick.AddListener(OnPlayButtonClicked);
            quitButton.onClick.AddListener(OnQuitButtonClicked);
            storeButton.onClick.AddListener(OnStoreButtonClicked);
            accountButton.onClick.AddListener(OnAccountButtonClicked);
            settingsButton.onClick.AddListener(OnSettingsButtonClicked);
            competitionButton.onClick.AddListener(OnCompetitionButtonClicked);
            buttonAppearance.onClick.AddListener(OnButtonAppearanceClicked);

            // Each sub-panel button is optional, and an unassigned one is simply left unwired.
            // Some of these buttons have their runtime listeners cleared before wiring; the others
            // just receive an extra listener.
            if (buttonAudio != null)
            {
                buttonAudio.onClick.AddListener(OnButtonAudioClicked);
            }
            if (buttonGraphics != null)
            {
                buttonGraphics.onClick.AddListener(OnButtonGraphicsClicked);
            }
            if (buttonBack != null)
            {
                buttonBack.onClick.AddListener(OnButtonBackClicked);
            }
            if (buttonChariots != null)
            {
                buttonChariots.onClick.AddListener(OnButtonChariotsClicked);
            }
            if (buttonUpgrades != null)
            {
                buttonUpgrades.onClick.AddListener(OnButtonUpgradesClicked);
            }
            if (buttonConsumables != null)
            {
                buttonConsumables.onClick.AddListener(OnButtonConsumablesClicked);
            }
            if (buttonStoreBack != null)
            {
                buttonStoreBack.onClick.AddListener(OnButtonStoreBackClicked);
            }
            if (buttonBanker != null)
            {
                buttonBanker.onClick.AddListener(OnButtonBankerClicked);
            }
            if (nitroatsBuyButton != null)
            {
                nitroatsBuyButton.onClick.RemoveAllListeners();
                // The lambda asks PriceManager for the price when the button is clicked, not when
                // it is wired. The cost charged is therefore the price at the moment of the press.
                // The item name must match a case in TryPurchaseConsumable.
                nitroatsBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Nitroats", PriceManager.Instance.GetNitroatsPrice()));
            }
            if (wheelsBuyButton != null)
            {
                wheelsBuyButton.onClick.RemoveAllListeners();
                wheelsBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Wheels", PriceManager.Instance.GetWheelsPrice()));
            }
            if (verutaBuyButton != null)
            {
                verutaBuyButton.onClick.RemoveAllListeners();
                verutaBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Veruta", PriceManager.Instance.GetVerutaPrice()));
            }
            if (revivesBuyButton != null)
            {
                revivesBuyButton.onClick.RemoveAllListeners();
                revivesBuyButton.onClick.AddListener(() => TryPurchaseConsumable("Revives", PriceManager.Instance.GetRevivesPrice()));
            }
            if (consumablesBackButton != null)
            {
                consumablesBackButton.onClick.RemoveAllListeners();
                consumablesBackButton.onClick.AddListener(OnConsumablesBackClicked);
            }
            if (closeFundsButton != null)
            {
                closeFundsButton.onClick.AddListener(CloseInsufficientFundsPanel);
            }
            if (buttonLogin != null)
            {
                buttonLogin.onClick.AddListener(OnButtonLoginClicked);
            }
            if (buttonProfile != null)
            {
                buttonProfile.onClick.AddListener(OnButtonProfileClicked);
            }
            if (buttonAccountBack != null)
            {
                buttonAccountBack.onClick.AddListener(OnButtonAccountBackClicked);
            }
            if (buttonLeaderboard != null)
            {
                buttonLeaderboard.onClick.AddListener(OnButtonLeaderboardClicked);
            }
            if (buttonEvents != null)
            {
                buttonEvents.onClick.AddListener(OnButtonEventsClicked);
            }
            if (buttonCompetitionBack != null)
            {
                buttonCompetitionBack.onClick.AddListener(OnButtonCompetitionBackClicked);
            }
            if (buttonViaLatina != null)
            {
                buttonViaLatina.onClick.RemoveAllListeners();
                buttonViaLatina.onClick.AddListener(OnButtonViaLatinaClicked);
            }
            if (buttonCourseBack != null)
            {
                buttonCourseBack.onClick.RemoveAllListeners();
                buttonCourseBack.onClick.AddListener(OnButtonCourseBackClicked);
            }
            if (buttonBankerBack != null)
            {
                buttonBankerBack.onClick.AddListener(OnButtonBankerBackClicked);
            }
            if (buttonConvert != null)
            {
                buttonConvert.onClick.AddListener(OnButtonConvertClicked);
            }
            if (buttonPurchase != null)
            {
                buttonPurchase.onClick.AddListener(OnButtonPurchaseClicked);
            }
            if (buttonYesConvert != null)
            {
                buttonYesConvert.onClick.AddListener(OnButtonYesConvertClicked);
            }
            if (buttonCancel != null)
            {
                buttonCancel.onClick.AddListener(OnButtonCancelClicked);
            }
            if (buttonChariotSkin != null)
            {
                buttonChariotSkin.onClick.RemoveAllListeners();
                buttonChariotSkin.onClick.AddListener(OnButtonChariotSkinClicked);
            }
            if (buttonAvatarSkin != null)
            {
                buttonAvatarSkin.onClick.AddListener(OnButtonAvatarSkinClicked);
            }
            if (buttonHorsesSkin != null)
            {
                buttonHorsesSkin.onClick.AddListener(OnButtonHorsesSkinClicked);
            }
            if (buttonAppearanceBack != null)
            {
                buttonAppearanceBack.onClick.AddListener(OnButtonAppearanceBackClicked);
            }
            if (buttonChariotChangeAppearance != null)
            {
                buttonChariotChangeAppearance.onClick.RemoveAllListeners();
                buttonChariotChangeAppearance.onClick.AddListener(OnButtonChariotChangeAppearanceClicked);
            }
            if (buttonChariotAppearanceBack != null)
            {
                buttonChariotAppearanceBack.onClick.RemoveAllListeners();
                buttonChariotAppearanceBack.onClick.AddListener(OnButtonChariotAppearanceBackClicked);
            }
        }
        else
        {
            Debug.LogError("Main menu buttons not assigned in UIManager!");
        }

        // Titles, panel colours, the first ShowMainMenu and the upgrades refresh all sit behind
        // this check. Without titleText, no panel is switched or tinted at startup, and the panels
        // keep the states they have in the scene.
        if (titleText != null)
        {
            titleText.text = "Escape from Rome";
            if (titleSettingsText != null)
            {
                titleSettingsText.text = "Settings";
            }
            if (titleStoreText != null)
            {
                titleStoreText.text = "Store";
            }
            if (titleConsumablesText != null)
            {
                titleConsumablesText.text = "Supplies for the road";
            }
            if (titleAccountText != null)
            {
                titleAccountText.text = "Account";
            }
            if (titleCompetitionText != null)
            {
                titleCompetitionText.text = "Competition";
            }
            if (titleBankerText != null)
            {
                titleBankerText.text = "Banker";
            }
            if (chariotAppearanceText != null)
            {
                chariotAppearanceText.text = "Select a chariot skin and confirm";
            }
            if (panelMain != null)
            {
                // Alpha 0 makes the panel's own Image fully transparent while its child buttons
                // and texts stay visible. The RGB values have no visible effect at this alpha.
                panelMain.color = new Color(0.1f, 0.1f, 0.1f, 0f);
            }
            if (panelSettings != null)
            {
                panelSettings.color = new Color(0.2f, 0.2f, 0.2f, 0f);
            }
            if (panelStore != null)
            {
                panelStore.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }
            if (upgradesPanel != null)
            {
                upgradesPanel.GetComponent<Image>().color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }
            if (panelConsumables != null)
            {
                panelConsumables.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }
            if (panelAccount != null)
            {
                panelAccount.color = new Color(0.18f, 0.18f, 0.18f, 0f);
            }
            if (panelCompetition != null)
            {
                panelCompetition.color = new Color(0.12f, 0.12f, 0.12f, 0f);
            }
            if (panelCourseSelection != null)
            {
                panelCourseSelection.color = new Color(0.13f, 0.13f, 0.13f, 0f);
            }
            if (panelBanker != null)
            {
                panelBanker.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }
            if (panelConvertWarning != null)
            {
                // The conversion warning is the only panel tinted with a nonzero alpha here (0.8),
                // so it dims whatever lies behind it.
                panelConvertWarning.color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            }
            if (panelAppearance != null)
            {
                panelAppearance.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }
            if (panelChariotAppearance != null)
            {
                panelChariotAppearance.color = new Color(0.15f, 0.15f, 0.15f, 0f);
            }

            // Puts the menu into a known starting state: the main panel is on, every other panel
            // is off, and the currency labels are filled.
            ShowMainMenu();
            // The order in which Awake runs on different objects is not fixed, so UpgradeManager
            // may not have set its Instance yet. In that case the refresh is skipped and the cause
            // is logged.
            if (upgradesPanel != null && UpgradeManager.Instance != null)
            {
                upgradesPanel.UpdateUI();
            }
            else
            {
                Debug.LogWarning("Skipping UpgradesPanel UpdateUI in Awake: UpgradesPanel or UpgradeManager not ready");
                if (upgradesPanel == null)
                {
                    Debug.LogError("upgradesPanel is null in UIManager Awake!");
                }
                if (UpgradeManager.Instance == null)
                {
                    Debug.LogError("UpgradeManager.Instance is null in UIManager Awake!");
                }
            }
        }
    }

    /// <summary>
    /// Work that must happen every frame: the debug keys, the message countdown and the Banker
    /// Convert button state.
    /// </summary>
    private void Update()
    {
        // R resets everything, F adds currency and U unlocks chariot skin 2, on any panel, because
        // these checks run every frame. They are debug keys: a released build ignores them.
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.R))
        {
            ResetAll();
        }
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F))
        {
            // The labels and the upgrades panel are redrawn at once so the added amounts show
            // without reopening a panel.
            CurrencyManager.Instance.DebugAddCurrency();
            UpdateCurrencyUI();
            if (upgradesPanel != null)
            {
                upgradesPanel.UpdateUI();
            }
        }
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.U))
        {
            CosmeticsManager.Instance.UnlockCosmetic("chariot", 2);
            // The grid buttons exist only after ShowChariotAppearanceMenu has built them. They are
            // re-evaluated only while that panel is visible; otherwise the next opening rebuilds
            // them anyway.
            if (panelChariotAppearance != null && panelChariotAppearance.gameObject.activeInHierarchy)
            {
                RefreshChariotAppearanceButtons();
            }
        }

        // Counts down by scaled frame time. For example, with 2 seconds left at 60 fps, about 120
        // frames pass before the message is hidden. If Time.timeScale is 0 the countdown stops.
        // The timer still runs out even when consumablesMessage is unassigned.
        if (messageDisplayTimer > 0)
        {
            messageDisplayTimer -= Time.deltaTime;
            if (messageDisplayTimer <= 0 && consumablesMessage != null)
            {
                consumablesMessage.gameObject.SetActive(false);
            }
        }

        // Called every frame, not only when the Banker panel opens, so the Convert button follows
        // the Gravitas balance however that balance changes.
        UpdateBankerUI();
    }

    private void OnPlayButtonClicked()
    {
        Debug.Log("Play button clicked!");
        // Play leads to the course selection panel; a race scene is loaded only from there.
        ShowCourseSelectionMenu();
    }

    private void OnQuitButtonClicked()
    {
        Debug.Log("Quit button clicked!");
        // In the Editor, Application.Quit does nothing; only a built player closes.
        Application.Quit();
    }

    private void OnStoreButtonClicked()
    {
        Debug.Log("Store button clicked!");
        ShowStoreMenu();
    }

    private void OnAccountButtonClicked()
    {
        Debug.Log("Account button clicked!");
        ShowAccountMenu();
    }

    private void OnSettingsButtonClicked()
    {
        Debug.Log("Settings button clicked!");
        ShowSettingsMenu();
    }

    private void OnCompetitionButtonClicked()
    {
        Debug.Log("Competition button clicked!");
        ShowCompetitionMenu();
    }

    private void OnButtonAppearanceClicked()
    {
        Debug.Log("Appearance button clicked!");
        ShowAppearanceMenu();
    }

    private void OnButtonAudioClicked()
    {
        Debug.Log("Audio settings clicked!");
    }

    private void OnButtonGraphicsClicked()
    {
        Debug.Log("Graphics settings clicked!");
    }

    private void OnButtonBackClicked()
    {
        Debug.Log("Back button clicked!");
        ShowMainMenu();
    }

    private void OnButtonChariotsClicked()
    {
        Debug.Log("Chariots button clicked!");
    }

    private void OnButtonUpgradesClicked()
    {
        Debug.Log("Upgrades button clicked!");
        // Only the Store panel is hidden here, because UpgradesPanel.Show controls its own
        // visibility. Every Show method in this class hides it again through Hide.
        if (upgradesPanel != null)
        {
            if (panelStore != null) panelStore.gameObject.SetActive(false);
            upgradesPanel.Show();
        }
        else
        {
            Debug.LogError("Cannot show Upgrades panel: upgradesPanel is null!");
        }
    }

    private void OnButtonConsumablesClicked()
    {
        Debug.Log("Consumables button clicked!");
        ShowConsumablesMenu();
    }

    private void OnButtonStoreBackClicked()
    {
        Debug.Log("Store Back button clicked!");
        ShowMainMenu();
    }

    private void OnButtonBankerClicked()
    {
        Debug.Log("Banker button clicked!");
        ShowBankerMenu();
    }

    private void OnConsumablesBackClicked()
    {
        Debug.Log("Consumables Back button clicked!");
        // The consumables panel is reached from the Store, so Back returns there rather than to
        // the main menu.
        ShowStoreMenu();
    }

    private void CloseInsufficientFundsPanel()
    {
    }

    /// <summary>
    /// Spends cost Gravitas through CurrencyManager. Only if the spend is accepted does it add one
    /// to the item's stored count and redraw the labels. A refused spend changes nothing on screen
    /// and shows no message.
    /// </summary>
    private void TryPurchaseConsumable(string itemName, int cost)
    {
        // A call that arrives while another purchase is still being processed returns at once. The
        // flag is cleared at the end whether or not the spend went through.
        if (isPurchasing) return;
        isPurchasing = true;

        if (CurrencyManager.Instance.SpendGravitas(cost))
        {
            switch (itemName)
            {
                case "Nitroats":
                    // A missing key counts as 3, so the first purchase stores 4 (3 plus 1).
                    // UpdateConsumablesUI reads with the same default, so the label and the stored
                    // value agree.
                    int nitroatsCount = PlayerPrefs.GetInt("NitroatsCount", 3) + 1;
                    PlayerPrefs.SetInt("NitroatsCount", nitroatsCount);
                    if (nitroatsText != null) nitroatsText.text = $"Nitroats: {nitroatsCount} - Cost: {PriceManager.Instance.GetNitroatsPrice()}";
                    break;
                case "Wheels":
                    // The key is WheelCount in the singular, which matches the read in
                    // UpdateConsumablesUI. Both places must change together.
                    int wheelsCount = PlayerPrefs.GetInt("WheelCount", 3) + 1;
                    PlayerPrefs.SetInt("WheelCount", wheelsCount);
                    if (wheelsText != null) wheelsText.text = $"Wheels: {wheelsCount} - Cost: {PriceManager.Instance.GetWheelsPrice()}";
                    break;
                case "Veruta":
                    int verutaCount = PlayerPrefs.GetInt("VerutaCount", 3) + 1;
                    PlayerPrefs.SetInt("VerutaCount", verutaCount);
                    if (verutaText != null) verutaText.text = $"Veruta: {verutaCount} - Cost: {PriceManager.Instance.GetVerutaPrice()}";
                    break;
                case "Revives":
                    int revivesCount = PlayerPrefs.GetInt("RevivesCount", 3) + 1;
                    PlayerPrefs.SetInt("RevivesCount", revivesCount);
                    if (revivesText != null) revivesText.text = $"Revives: {revivesCount} - Cost: {PriceManager.Instance.GetRevivesPrice()}";
                    break;
            }
            Debug.Log($"{itemName} purchased for {cost} Gravitas");
            UpdateCurrencyUI();
            // Rewrites all four labels and re-checks every buy button against the lower balance.
            // Any button whose price now exceeds what is left becomes non-interactable.
            UpdateConsumablesUI();
        }

        isPurchasing = false;
    }

    private void OnButtonLoginClicked()
    {
        Debug.Log("Login button clicked!");
    }

    private void OnButtonProfileClicked()
    {
        Debug.Log("Profile button clicked!");
    }

    private void OnButtonAccountBackClicked()
    {
        Debug.Log("Account Back button clicked!");
        ShowSettingsMenu();
    }

    private void OnButtonLeaderboardClicked()
    {
        Debug.Log("Leaderboard button clicked!");
    }

    private void OnButtonEventsClicked()
    {
        Debug.Log("Events button clicked!");
    }

    private void OnButtonCompetitionBackClicked()
    {
        Debug.Log("Competition Back button clicked!");
        ShowMainMenu();
    }

    private void OnButtonViaLatinaClicked()
    {
        Debug.Log("=== VIA LATINA BUTTON CLICKED ===");

        // Hides the menu visuals immediately so nothing of the menu is seen during the frame
        // before the canvas is destroyed.
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBackground != null) panelBackground.SetActive(false);
        if (textMainTitle != null) textMainTitle.SetActive(false);
        if (textGravitas != null) textGravitas.SetActive(false);
        if (textDenarii != null) textDenarii.SetActive(false);
        if (imageFiefdomLogo != null) imageFiefdomLogo.SetActive(false);

        // The load runs in a coroutine so it can wait one frame after the hiding above.
        StartCoroutine(LoadViaLatinaDelayed());
    }

    /// <summary>
    /// Waits one frame, destroys the menu canvas, resets the global time scale and replaces the
    /// current scene.
    /// </summary>
    private System.Collections.IEnumerator LoadViaLatinaDelayed()
    {
        yield return null; // Wait one frame

        Debug.Log("Destroying mainMenuCanvas and UIManager");
        if (mainMenuCanvas != null)
        {
            // Destroy only marks the object; it is removed at the end of the current frame.
            Destroy(mainMenuCanvas);
        }

        Debug.Log("Loading ViaLatina scene");
        // Time.timeScale is global and survives scene loads. A value left at 0 by a pause would
        // freeze the new scene.
        Time.timeScale = 1f; // Reset timeScale
        // Single mode unloads all scenes that are currently loaded, so menu objects not destroyed
        // above go with them unless marked DontDestroyOnLoad.
        UnityEngine.SceneManagement.SceneManager.LoadScene("ViaLatina", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }

    private void OnButtonCourseBackClicked()
    {
        Debug.Log("Course Back button clicked!");
        ShowMainMenu();
    }

    private void OnButtonBankerBackClicked()
    {
        Debug.Log("Banker Back button clicked!");
        // The Banker opens from the Store, so Back returns to the Store.
        ShowStoreMenu();
    }

    private void OnButtonConvertClicked()
    {
        Debug.Log("Convert button clicked!");
        if (panelConvertWarning != null && convertWarningText != null)
        {
            // The N0 format adds the current culture's group separator and no decimals. Under an
            // English culture, the default values read "1,000 Gravitas will be exchanged for 10
            // Denarii".
            convertWarningText.text = $"NOTE: {gravitasToConvert:N0} Gravitas will be exchanged for {denariiPerConversion} Denarii. Will you convert?";
            panelConvertWarning.gameObject.SetActive(true);
        }
    }

    private void OnButtonPurchaseClicked()
    {
        Debug.Log("Purchase button clicked!");
    }

    /// <summary>
    /// Denarii are added only after a successful spend. In both outcomes the warning closes and the
    /// Banker panel is shown again.
    /// </summary>
    private void OnButtonYesConvertClicked()
    {
        Debug.Log("Yes Convert button clicked!");
        // Whether the conversion happens depends on the value SpendGravitas returns, not on the
        // Convert button having been enabled.
        if (CurrencyManager.Instance.SpendGravitas(gravitasToConvert))
        {
            CurrencyManager.Instance.AddDenarii(denariiPerConversion);
            Debug.Log($"Converted {gravitasToConvert} Gravitas to {denariiPerConversion} Denarii");
            UpdateCurrencyUI();
            // The Convert button is re-checked at once. For example, a balance of 1500 drops to
            // 500, which disables the button.
            UpdateBankerUI();

            if (panelConvertWarning != null)
            {
                panelConvertWarning.gameObject.SetActive(false);
            }
            // ShowBankerMenu also hides the warning and calls LoadCurrency before it redraws the
            // labels.
            ShowBankerMenu(); // Return to Banker panel
        }
        else
        {
            Debug.LogWarning("Not enough Gravitas to convert!");
            if (panelConvertWarning != null)
            {
                panelConvertWarning.gameObject.SetActive(false);
            }
            ShowBankerMenu(); // Return to Banker panel even if conversion fails
        }
    }

    private void OnButtonCancelClicked()
    {
        Debug.Log("Cancel button clicked!");
        if (panelConvertWarning != null)
        {
            panelConvertWarning.gameObject.SetActive(false);
        }
        ShowBankerMenu(); // Return to Banker panel
    }

    private void OnButtonChariotSkinClicked()
    {
        Debug.Log("Chariot Skin button clicked! - Start");
        ShowChariotAppearanceMenu();
    }

    private void OnButtonAvatarSkinClicked()
    {
        Debug.Log("Avatar Skin button clicked!");
    }

    private void OnButtonHorsesSkinClicked()
    {
        Debug.Log("Horses Skin button clicked!");
    }

    private void OnButtonAppearanceBackClicked()
    {
        Debug.Log("Appearance Back button clicked!");
        ShowMainMenu();
    }

    /// <summary>
    /// Saves the pending selection only if it still indexes the current chariot list. With three
    /// skins, for example, indices 0 to 2 are saved and 3 is rejected with a warning.
    /// </summary>
    private void OnButtonChariotChangeAppearanceClicked()
    {
        Debug.Log("Chariot Change Appearance button clicked!");
        if (selectedSkinIndex >= 0 && selectedSkinIndex < CosmeticsManager.Instance.GetAllCosmetics("chariot").Length)
        {
            PlayerPrefs.SetInt("ChariotSkinIndex", selectedSkinIndex);
            // PlayerPrefs.Save writes to storage immediately instead of waiting for the
            // application to quit.
            PlayerPrefs.Save();
            Debug.Log($"Chariot skin confirmed: Index {selectedSkinIndex}, Material {CosmeticsManager.Instance.GetAllCosmetics("chariot")[selectedSkinIndex].name}");
        }
        else
        {
            Debug.LogWarning("No skin selected or invalid index!");
        }
    }

    private void OnButtonChariotAppearanceBackClicked()
    {
        Debug.Log("Chariot Appearance Back button clicked!");
        ShowAppearanceMenu();
    }

    /// <summary>
    /// Every Show method follows the same pattern. It turns its own panel on and turns every other
    /// panel off, including the upgrades panel and the conversion warning, then redraws the
    /// currency labels. A new panel must be added to all of these methods.
    /// </summary>
    public void ShowMainMenu()
    {
        Debug.Log("Showing Main Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(true);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        // LoadCurrency runs before the labels are redrawn. ShowAccountMenu, ShowCompetitionMenu
        // and ShowCourseSelectionMenu skip this call and only redraw.
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowSettingsMenu()
    {
        Debug.Log("Showing Settings Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(true);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowStoreMenu()
    {
        Debug.Log("Showing Store Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(true);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowConsumablesMenu()
    {
        Debug.Log("Showing Consumables Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null)
        {
            panelConsumables.gameObject.SetActive(true);
            // The consumable labels and buy buttons are refreshed each time this panel opens,
            // against the balance at that moment.
            UpdateConsumablesUI();
        }
        else
        {
            Debug.LogError("PanelConsumables is null!");
        }
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowAccountMenu()
    {
        Debug.Log("Showing Account Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(true);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        UpdateCurrencyUI();
    }

    public void ShowCompetitionMenu()
    {
        Debug.Log("Showing Competition Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(true);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        UpdateCurrencyUI();
    }

    public void ShowCourseSelectionMenu()
    {
        Debug.Log("Showing Course Selection Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null)
        {
            panelCourseSelection.gameObject.SetActive(true);
            Debug.Log("PanelCourseSelection set to active");
        }
        else
        {
            Debug.LogError("PanelCourseSelection is null!");
        }
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        UpdateCurrencyUI();
    }

    public void ShowBankerMenu()
    {
        Debug.Log("Showing Banker Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null)
        {
            panelBanker.gameObject.SetActive(true);
            // Sets the Convert button right away instead of leaving it for the next Update.
            UpdateBankerUI();
        }
        else
        {
            Debug.LogError("PanelBanker is null!");
        }
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    public void ShowAppearanceMenu()
    {
        Debug.Log("Showing Appearance Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null)
        {
            panelAppearance.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError("PanelAppearance is null!");
        }
        if (panelChariotAppearance != null) panelChariotAppearance.gameObject.SetActive(false);
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Rebuilds the skin grid from scratch on every opening, so the grid reflects the current skin
    /// list and unlock state.
    /// </summary>
    public void ShowChariotAppearanceMenu()
    {
        Debug.Log("Showing Chariot Appearance Menu");
        if (panelMain != null) panelMain.gameObject.SetActive(false);
        if (panelSettings != null) panelSettings.gameObject.SetActive(false);
        if (panelStore != null) panelStore.gameObject.SetActive(false);
        if (upgradesPanel != null) upgradesPanel.Hide();
        if (panelConsumables != null) panelConsumables.gameObject.SetActive(false);
        if (panelAccount != null) panelAccount.gameObject.SetActive(false);
        if (panelCompetition != null) panelCompetition.gameObject.SetActive(false);
        if (panelCourseSelection != null) panelCourseSelection.gameObject.SetActive(false);
        if (panelBanker != null) panelBanker.gameObject.SetActive(false);
        if (panelConvertWarning != null) panelConvertWarning.gameObject.SetActive(false);
        if (panelAppearance != null) panelAppearance.gameObject.SetActive(false);
        if (panelChariotAppearance != null)
        {
            panelChariotAppearance.gameObject.SetActive(true);
            // The pending selection restarts from the saved skin, or 0 if none is saved. Any
            // unconfirmed choice from an earlier visit is discarded.
            selectedSkinIndex = PlayerPrefs.GetInt("ChariotSkinIndex", 0);
            // The old buttons are destroyed only at the end of the frame. Until then they remain
            // children of skinGrid alongside the new ones.
            foreach (Transform child in skinGrid)
            {
                Destroy(child.gameObject);
            }
            CosmeticsManager.CosmeticItem[] chariotSkins = CosmeticsManager.Instance.GetAllCosmetics("chariot");
            for (int i = 0; i < chariotSkins.Length; i++)
            {
                // The for loop's i is a single variable shared by all iterations. Without this
                // copy, every button's lambda would see its final value, chariotSkins.Length.
                int index = i; // Capture for lambda
                // Instantiating with a parent places the new button inside the grid. The Button is
                // read from the prefab's root.
                Button skinButton = Instantiate(skinButtonPrefab, skinGrid).GetComponent<Button>();
                TMP_Text skinText = skinButton.GetComponentInChildren<TMP_Text>();
                if (skinText != null)
                {
                    skinText.text = chariotSkins[i].name;
                }
                // A locked skin gets a non-interactable button and so cannot be selected. Index i
                // is the skin's position in the array returned above.
                skinButton.interactable = CosmeticsManager.Instance.IsCosmeticUnlocked("chariot", i);
                skinButton.onClick.AddListener(() => SelectChariotSkin(index));
            }
        }
        else
        {
            Debug.LogError("PanelChariotAppearance is null!");
        }
        CurrencyManager.Instance.LoadCurrency();
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Re-checks the unlock state of the existing grid buttons without rebuilding them. It assumes
    /// the n-th child is the button for skin n, as ShowChariotAppearanceMenu creates them. A child
    /// without a Button still advances the index.
    /// </summary>
    private void RefreshChariotAppearanceButtons()
    {
        Debug.Log("Refreshing Chariot Appearance Buttons");
        if (skinGrid != null)
        {
            int index = 0;
            foreach (Transform child in skinGrid)
            {
                Button skinButton = child.GetComponent<Button>();
                if (skinButton != null)
                {
                    skinButton.interactable = CosmeticsManager.Instance.IsCosmeticUnlocked("chariot", index);
                }
                index++;
            }
        }
    }

    private void UpdateBankerUI()
    {
        if (buttonConvert != null)
        {
            int gravitas = CurrencyManager.Instance.GetGravitas();
            // For example, 999 Gravitas leaves Convert disabled and 1000 enables it.
            buttonConvert.interactable = gravitas >= gravitasToConvert;
        }
    }

    /// <summary>
    /// Gravitas is read straight from the TotalGravitas PlayerPrefs key, so the label shows the
    /// value last stored there. Denarii come from CurrencyManager.
    /// </summary>
    public void UpdateCurrencyUI()
    {
        if (gravitasText != null)
        {
            gravitasText.text = $"Gravitas: {PlayerPrefs.GetInt("TotalGravitas", 0)}";
        }
        if (denariiText != null)
        {
            denariiText.text = $"Denarii: {CurrencyManager.Instance.GetDenarii()}";
        }
    }

    /// <summary>
    /// Uses a single Gravitas reading for all four buttons. Each buy button is interactable only
    /// when that balance covers its current price; a price of 50 against a balance of 49 disables
    /// it. A button is updated only when its label is assigned.
    /// </summary>
    private void UpdateConsumablesUI()
    {
        int gravitas = CurrencyManager.Instance.GetGravitas();

        if (nitroatsText != null)
        {
            int price = PriceManager.Instance.GetNitroatsPrice();
            nitroatsText.text = $"Nitroats: {PlayerPrefs.GetInt("NitroatsCount", 3)} - Cost: {price}";
            if (nitroatsBuyButton != null)
            {
                nitroatsBuyButton.interactable = gravitas >= price;
            }
        }
        if (wheelsText != null)
        {
            int price = PriceManager.Instance.GetWheelsPrice();
            wheelsText.text = $"Wheels: {PlayerPrefs.GetInt("WheelCount", 3)} - Cost: {price}";
            if (wheelsBuyButton != null)
            {
                wheelsBuyButton.interactable = gravitas >= price;
            }
        }
        if (verutaText != null)
        {
            int price = PriceManager.Instance.GetVerutaPrice();
            verutaText.text = $"Veruta: {PlayerPrefs.GetInt("VerutaCount", 3)} - Cost: {price}";
            if (verutaBuyButton != null)
            {
                verutaBuyButton.interactable = gravitas >= price;
            }
        }
        if (revivesText != null)
        {
            int price = PriceManager.Instance.GetRevivesPrice();
            revivesText.text = $"Revives: {PlayerPrefs.GetInt("RevivesCount", 3)} - Cost: {price}";
            if (revivesBuyButton != null)
            {
                revivesBuyButton.interactable = gravitas >= price;
            }
        }
    }

    /// <summary>
    /// Entry point for other code to award Gravitas and redraw the labels in a single call.
    /// </summary>
    public void AddGravitas(int amount)
    {
        CurrencyManager.Instance.AddGravitas(amount);
        UpdateCurrencyUI();
    }

    /// <summary>
    /// Unlike AddGravitas, this also redraws the upgrades panel after the labels.
    /// </summary>
    public void AddDenarii(int amount)
    {
        CurrencyManager.Instance.AddDenarii(amount);
        UpdateCurrencyUI();
        if (upgradesPanel != null)
        {
            upgradesPanel.UpdateUI();
        }
    }

    /// <summary>
    /// Debug reset reached from Update. It resets currency and upgrades, locks chariot skin 2, and
    /// redraws whatever shows those values.
    /// </summary>
    private void ResetAll()
    {
        // Reset Gravitas and Denarii
        CurrencyManager.Instance.ResetCurrency();
        UpdateCurrencyUI();

        // Reset upgrades
        if (UpgradeManager.Instance != null)
        {
            // Upgrades are reset only when UpgradeManager has set its Instance; the upgrades panel
            // is redrawn either way.
            UpgradeManager.Instance.ResetUpgrades();
        }
        if (upgradesPanel != null)
        {
            upgradesPanel.UpdateUI();
        }

        // Lock chariot skin 2
        CosmeticsManager.Instance.LockCosmetic("chariot", 2);

        // Refresh chariot appearance buttons if visible
        if (panelChariotAppearance != null && panelChariotAppearance.gameObject.activeInHierarchy)
        {
            RefreshChariotAppearanceButtons();
        }

        Debug.Log("All progress reset: Gravitas, Denarii, Upgrades, and ChariotBlue locked");
    }

    /// <summary>
    /// Called by the grid buttons. It only records the choice, which the confirm button later
    /// saves. An index outside the current list leaves the previous choice in place.
    /// </summary>
    private void SelectChariotSkin(int index)
    {
        if (index >= 0 && index < CosmeticsManager.Instance.GetAllCosmetics("chariot").Length)
        {
            selectedSkinIndex = index;
            Debug.Log($"Selected chariot skin: Index {index}, Material {CosmeticsManager.Instance.GetAllCosmetics("chariot")[index].name}");
        }
    }
}
