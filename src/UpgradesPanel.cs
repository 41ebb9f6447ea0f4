/*
 * Drives the shop screen for five upgrades. For each upgrade it shows the current value, the level
 * and the next-level price, and it enables the buy button only when the level is below 5 and the
 * player has enough Denarii. Start wires the buttons to the purchase handlers and fills the
 * display, and Show fills it again each time the panel opens. A purchase reads the current level,
 * prices level+1 through PriceManager and asks CurrencyManager to spend that amount. Only if the
 * spend succeeds does it raise the level in UpgradeManager and refresh both this panel and the
 * parent UIManager's currency display. A failed spend opens an insufficient-funds popup that
 * states the shortfall.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradesPanel : MonoBehaviour
{
    /// <summary>
    /// Serialized references set in the Inspector. A missing button just gets no listener in Start.
    /// </summary>
    [SerializeField] private TMP_Text appleUpgradeText;
    [SerializeField] private Button appleUpgradeButton;
    [SerializeField] private Button upgradesBackButton;
    [SerializeField] private TMP_Text energyUpgradeText;
    [SerializeField] private Button energyUpgradeButton;
    [SerializeField] private TMP_Text wheelsUpgradeText;
    [SerializeField] private Button wheelsUpgradeButton;
    [SerializeField] private TMP_Text nitroatsUpgradeText;
    [SerializeField] private Button nitroatsUpgradeButton;
    [SerializeField] private TMP_Text verutaUpgradeText;
    [SerializeField] private Button verutaUpgradeButton;
    [SerializeField] private Image panelInsufficientFunds;
    [SerializeField] private TMP_Text fundsMessage;
    [SerializeField] private Button closeFundsButton;
    /// <summary>
    /// Found in Start and used for back navigation and the currency refresh. If it is null, those
    /// steps are skipped.
    /// </summary>
    private UIManager uiManager;

    private void Start()
    {
        // GetComponentInParent also checks this GameObject itself before it walks up the parents.
        uiManager = GetComponentInParent<UIManager>();
        if (uiManager == null) Debug.LogError("UIManager not found in parent hierarchy!");
        // Listeners are added only in Start, which runs once per component, so hiding and showing
        // the panel does not add duplicate handlers.
        if (appleUpgradeButton != null) appleUpgradeButton.onClick.AddListener(TryPurchaseAppleUpgrade);
        if (upgradesBackButton != null) upgradesBackButton.onClick.AddListener(OnUpgradesBackClicked);
        if (energyUpgradeButton != null) energyUpgradeButton.onClick.AddListener(TryPurchaseEnergyUpgrade);
        if (wheelsUpgradeButton != null) wheelsUpgradeButton.onClick.AddListener(TryPurchaseWheelsUpgrade);
        if (nitroatsUpgradeButton != null) nitroatsUpgradeButton.onClick.AddListener(TryPurchaseNitroatsUpgrade);
        if (verutaUpgradeButton != null) verutaUpgradeButton.onClick.AddListener(TryPurchaseVerutaUpgrade);
        if (closeFundsButton != null) closeFundsButton.onClick.AddListener(CloseInsufficientFundsPanel);
        UpdateUI();
    }
    /// <summary>
    /// Refreshes on every open because the Denarii balance, and with it affordability, may have
    /// changed while the panel was hidden.
    /// </summary>
    public void Show() { gameObject.SetActive(true); UpdateUI(); }
    /// <summary>
    /// Also closes the insufficient-funds popup, so it is not still open the next time the panel is
    /// shown.
    /// </summary>
    public void Hide() { gameObject.SetActive(false); if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(false); }
    public void UpdateUI()
    {
        // If any one of the ten text or button references is missing, the whole refresh is
        // skipped, not just that row.
        if (appleUpgradeText == null || appleUpgradeButton == null || energyUpgradeText == null || energyUpgradeButton == null || wheelsUpgradeText == null || wheelsUpgradeButton == null || nitroatsUpgradeText == null || nitroatsUpgradeButton == null || verutaUpgradeText == null || verutaUpgradeButton == null) { Debug.LogWarning("Upgrade UI elements not assigned in UpgradesPanel!"); return; }
        // With no UpgradeManager, every row reads N/A and every buy button is disabled.
        if (UpgradeManager.Instance == null) { Debug.LogWarning("UpgradeManager.Instance is null!"); appleUpgradeText.text = "Apple Level: N/A"; appleUpgradeButton.interactable = false; energyUpgradeText.text = "Energy Level: N/A"; energyUpgradeButton.interactable = false; wheelsUpgradeText.text = "Wheels Level: N/A"; wheelsUpgradeButton.interactable = false; nitroatsUpgradeText.text = "Nitroats Level: N/A"; nitroatsUpgradeButton.interactable = false; verutaUpgradeText.text = "Veruta Level: N/A"; verutaUpgradeButton.interactable = false; return; }
        
        // Apple Upgrade
        int appleLevel = UpgradeManager.Instance.GetAppleUpgradeLevel();
        // Priced even at level 5, but at the cap the value is neither shown nor used to enable the
        // button.
        int appleCost = PriceManager.Instance.GetAppleUpgradePrice(appleLevel + 1);
        int appleEnergy = UpgradeManager.Instance.GetAppleEnergy();
        // At level 2 this shows "Apple Energy Gain: 15 - Level: 2 - Cost: …"; at level 5 it shows
        // only "Apple Energy: Max", without the value.
        appleUpgradeText.text = appleLevel < 5 ? $"Apple Energy Gain: {appleEnergy} - Level: {appleLevel} - Cost: {appleCost} Denarii" : "Apple Energy: Max";
        // The && short-circuits, so the balance is checked only below the cap. For example, a
        // balance of 40 against a cost of 50 leaves the button disabled.
        appleUpgradeButton.interactable = appleLevel < 5 && CurrencyManager.Instance.GetDenarii() >= appleCost;
        
        // Energy Upgrade (Horse Energy)
        int energyLevel = UpgradeManager.Instance.GetEnergyUpgradeLevel();
        int energyCost = PriceManager.Instance.GetEnergyUpgradePrice(energyLevel + 1);
        float horseEnergy = UpgradeManager.Instance.GetEnergyValue();
        // Unlike the apple row, the max-level text still shows the current value, for example
        // "Horse Energy: 135 - Level: Max".
        energyUpgradeText.text = energyLevel < 5 ? $"Horse Max Energy: {horseEnergy} - Level: {energyLevel} - Cost: {energyCost} Denarii" : $"Horse Energy: {horseEnergy} - Level: Max";
        energyUpgradeButton.interactable = energyLevel < 5 && CurrencyManager.Instance.GetDenarii() >= energyCost;
        
        // Wheels Upgrade
        int wheelsLevel = UpgradeManager.Instance.GetWheelsUpgradeLevel();
        int wheelsCost = PriceManager.Instance.GetWheelsUpgradePrice(wheelsLevel + 1);
        int repairValue = UpgradeManager.Instance.GetWheelsRepairValue();
        wheelsUpgradeText.text = wheelsLevel < 5 ? $"Wheel Repair: +{repairValue} HP - Level: {wheelsLevel} - Cost: {wheelsCost} Denarii" : $"Wheel Repair: +{repairValue} HP - Level: Max";
        wheelsUpgradeButton.interactable = wheelsLevel < 5 && CurrencyManager.Instance.GetDenarii() >= wheelsCost;
        
        // Nitroats Upgrade
        int nitroatsLevel = UpgradeManager.Instance.GetNitroatsUpgradeLevel();
        int nitroatsCost = PriceManager.Instance.GetNitroatsUpgradePrice(nitroatsLevel + 1);
        float nitroatsDuration = UpgradeManager.Instance.GetNitroatsDuration();
        nitroatsUpgradeText.text = nitroatsLevel < 5 ? $"Nitroats Duration: {nitroatsDuration}s - Level: {nitroatsLevel} - Cost: {nitroatsCost} Denarii" : $"Nitroats Duration: {nitroatsDuration}s - Level: Max";
        nitroatsUpgradeButton.interactable = nitroatsLevel < 5 && CurrencyManager.Instance.GetDenarii() >= nitroatsCost;
        
        // Veruta Upgrade
        int verutaLevel = UpgradeManager.Instance.GetVerutaUpgradeLevel();
        int verutaCost = PriceManager.Instance.GetVerutaUpgradePrice(verutaLevel + 1);
        int verutaCount = UpgradeManager.Instance.GetVerutaCount();
        verutaUpgradeText.text = verutaLevel < 5 ? $"Veruta Count: {verutaCount} - Level: {verutaLevel} - Cost: {verutaCost} Denarii" : $"Veruta Count: {verutaCount} - Level: Max";
        verutaUpgradeButton.interactable = verutaLevel < 5 && CurrencyManager.Instance.GetDenarii() >= verutaCost;
    }
    /// <summary>
    /// The charge happens before the level rises. The level and price are read fresh from the
    /// managers on every click, not taken from the values displayed.
    /// </summary>
    private void TryPurchaseAppleUpgrade()
    {
        if (UpgradeManager.Instance == null) { Debug.LogError("UpgradeManager.Instance is null!"); return; }
        Debug.Log("TryPurchaseAppleUpgrade called");
        int appleLevel = UpgradeManager.Instance.GetAppleUpgradeLevel();
        int appleCost = PriceManager.Instance.GetAppleUpgradePrice(appleLevel + 1);
        // UpgradeApples runs only when SpendDenarii returns true, so a failed spend leaves both
        // the balance and the level untouched.
        if (CurrencyManager.Instance.SpendDenarii(appleCost))
        {
            UpgradeManager.Instance.UpgradeApples();
            // Re-evaluates every row, because the lower balance can make other upgrades
            // unaffordable.
            UpdateUI();
            if (uiManager != null) uiManager.UpdateCurrencyUI();
            Debug.Log($"Apple upgraded for {appleCost} Denarii");
        }
        else
        {
            // Shortfall example: a cost of 50 with a balance of 35 gives "Need 15 more."
            int needed = appleCost - CurrencyManager.Instance.GetDenarii();
            if (fundsMessage != null) fundsMessage.text = $"Not enough Denarii! Need {needed} more.";
            if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Same flow as the apple purchase, applied to the horse energy level.
    /// </summary>
    private void TryPurchaseEnergyUpgrade()
    {
        if (UpgradeManager.Instance == null) { Debug.LogError("UpgradeManager.Instance is null!"); return; }
        Debug.Log("TryPurchaseEnergyUpgrade called");
        int energyLevel = UpgradeManager.Instance.GetEnergyUpgradeLevel();
        int energyCost = PriceManager.Instance.GetEnergyUpgradePrice(energyLevel + 1);
        if (CurrencyManager.Instance.SpendDenarii(energyCost))
        {
            UpgradeManager.Instance.UpgradeEnergy();
            UpdateUI();
            if (uiManager != null) uiManager.UpdateCurrencyUI();
            Debug.Log($"Energy upgraded for {energyCost} Denarii");
        }
        else
        {
            int needed = energyCost - CurrencyManager.Instance.GetDenarii();
            if (fundsMessage != null) fundsMessage.text = $"Not enough Denarii! Need {needed} more.";
            if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Same flow as the apple purchase, applied to the wheels level.
    /// </summary>
    private void TryPurchaseWheelsUpgrade()
    {
        if (UpgradeManager.Instance == null) { Debug.LogError("UpgradeManager.Instance is null!"); return; }
        Debug.Log("TryPurchaseWheelsUpgrade called");
        int wheelsLevel = UpgradeManager.Instance.GetWheelsUpgradeLevel();
        int wheelsCost = PriceManager.Instance.GetWheelsUpgradePrice(wheelsLevel + 1);
        if (CurrencyManager.Instance.SpendDenarii(wheelsCost))
        {
            UpgradeManager.Instance.UpgradeWheels();
            UpdateUI();
            if (uiManager != null) uiManager.UpdateCurrencyUI();
            Debug.Log($"Wheels upgraded for {wheelsCost} Denarii");
        }
        else
        {
            int needed = wheelsCost - CurrencyManager.Instance.GetDenarii();
            if (fundsMessage != null) fundsMessage.text = $"Not enough Denarii! Need {needed} more.";
            if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Same flow as the apple purchase, applied to the Nitroats level.
    /// </summary>
    private void TryPurchaseNitroatsUpgrade()
    {
        if (UpgradeManager.Instance == null) { Debug.LogError("UpgradeManager.Instance is null!"); return; }
        Debug.Log("TryPurchaseNitroatsUpgrade called");
        int nitroatsLevel = UpgradeManager.Instance.GetNitroatsUpgradeLevel();
        int nitroatsCost = PriceManager.Instance.GetNitroatsUpgradePrice(nitroatsLevel + 1);
        if (CurrencyManager.Instance.SpendDenarii(nitroatsCost))
        {
            UpgradeManager.Instance.UpgradeNitroats();
            UpdateUI();
            if (uiManager != null) uiManager.UpdateCurrencyUI();
            Debug.Log($"Nitroats upgraded for {nitroatsCost} Denarii");
        }
        else
        {
            int needed = nitroatsCost - CurrencyManager.Instance.GetDenarii();
            if (fundsMessage != null) fundsMessage.text = $"Not enough Denarii! Need {needed} more.";
            if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Same flow as the apple purchase, applied to the Veruta level.
    /// </summary>
    private void TryPurchaseVerutaUpgrade()
    {
        if (UpgradeManager.Instance == null) { Debug.LogError("UpgradeManager.Instance is null!"); return; }
        Debug.Log("TryPurchaseVerutaUpgrade called");
        int verutaLevel = UpgradeManager.Instance.GetVerutaUpgradeLevel();
        int verutaCost = PriceManager.Instance.GetVerutaUpgradePrice(verutaLevel + 1);
        if (CurrencyManager.Instance.SpendDenarii(verutaCost))
        {
            UpgradeManager.Instance.UpgradeVeruta();
            UpdateUI();
            if (uiManager != null) uiManager.UpdateCurrencyUI();
            Debug.Log($"Veruta upgraded for {verutaCost} Denarii");
        }
        else
        {
            int needed = verutaCost - CurrencyManager.Instance.GetDenarii();
            if (fundsMessage != null) fundsMessage.text = $"Not enough Denarii! Need {needed} more.";
            if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Returns to the store menu through UIManager. Without a UIManager, the click only logs.
    /// </summary>
    private void OnUpgradesBackClicked()
    {
        Debug.Log("Upgrades Back button clicked!");
        if (uiManager != null) uiManager.ShowStoreMenu();
    }
    /// <summary>
    /// Hides only the popup, so the upgrades panel stays open.
    /// </summary>
    private void CloseInsufficientFundsPanel() { if (panelInsufficientFunds != null) panelInsufficientFunds.gameObject.SetActive(false); }
}
