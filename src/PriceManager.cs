/*
 * Keeps one price table for the shop that lives across scene loads: the first instance to wake
 * becomes the static Instance and any later copy destroys itself. Consumable prices are single
 * values. Upgrade prices are looked up by level, with a bounds check that turns any bad level into
 * a price of 0.
 */
using UnityEngine;

public class PriceManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake by the first instance; stays null until some PriceManager has woken.
    /// </summary>
    public static PriceManager Instance { get; private set; }

    [Header("Consumables Prices (Gravitas)")]
    [SerializeField] private int nitroatsPrice = 100;
    [SerializeField] private int wheelsPrice = 100;
    [SerializeField] private int verutaPrice = 100;
    [SerializeField] private int revivesPrice = 100;

    [Header("Upgrade Base Prices (Denarii)")]
    [SerializeField] private int[] appleUpgradePrices = { 0, 10, 20, 30, 40, 50 };
    [SerializeField] private int[] energyUpgradePrices = { 0, 10, 20, 30, 40, 50 };
    [SerializeField] private int[] wheelsUpgradePrices = { 0, 10, 20, 30, 40, 50 };
    [SerializeField] private int[] nitroatsUpgradePrices = { 0, 10, 20, 30, 40, 50 };
    [SerializeField] private int[] verutaUpgradePrices = { 0, 10, 20, 30, 40, 50 };

    private void Awake()
    {
        // A second PriceManager, for example one placed in a scene that is loaded again, removes
        // its whole GameObject and leaves the first Instance in place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int GetNitroatsPrice() => nitroatsPrice;
    public int GetWheelsPrice() => wheelsPrice;
    public int GetVerutaPrice() => verutaPrice;
    public int GetRevivesPrice() => revivesPrice;

    public int GetAppleUpgradePrice(int level)
    {
        // A negative level or one past the end returns 0. With six entries, level 6 gives 0, the
        // same as the level-0 price.
        if (level < 0 || level >= appleUpgradePrices.Length) return 0;
        return appleUpgradePrices[level];
    }

    public int GetEnergyUpgradePrice(int level)
    {
        if (level < 0 || level >= energyUpgradePrices.Length) return 0;
        return energyUpgradePrices[level];
    }

    public int GetWheelsUpgradePrice(int level)
    {
        if (level < 0 || level >= wheelsUpgradePrices.Length) return 0;
        return wheelsUpgradePrices[level];
    }

    public int GetNitroatsUpgradePrice(int level)
    {
        if (level < 0 || level >= nitroatsUpgradePrices.Length) return 0;
        return nitroatsUpgradePrices[level];
    }

    public int GetVerutaUpgradePrice(int level)
    {
        if (level < 0 || level >= verutaUpgradePrices.Length) return 0;
        return verutaUpgradePrices[level];
    }
}
