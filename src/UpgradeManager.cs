/*
 * Keeps five persistent upgrade levels as a singleton that survives scene loads, and maps each
 * level to a gameplay value through fixed six-entry tables. Awake settles which instance is kept
 * and reloads the levels from PlayerPrefs. Each Upgrade method raises one level by one, stopping
 * at 5, and at once writes all five levels back. The cost getters ask PriceManager for the price
 * of the next level. UpgradesPanel charges Denarii before it calls an Upgrade method; this class
 * takes no payment itself.
 */
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first manager to wake, and null before any has woken.
    /// </summary>
    public static UpgradeManager Instance { get; private set; }
    
    /// <summary>
    /// The getters index these tables directly with the level fields, so a level outside 0 to 5,
    /// such as a hand-edited PlayerPrefs value, makes them throw.
    /// </summary>
    private readonly int[] appleEnergyLevels = { 10, 12, 15, 20, 25, 35 }; // Indexes 0-5
    private readonly float[] horseEnergyLevels = { 100f, 110f, 115f, 120f, 125f, 135f }; // Indexes 0-5
    private readonly int[] wheelsRepairLevels = { 10, 20, 25, 30, 35, 40 }; // Indexes 0-5
    private readonly float[] nitroatsDurationLevels = { 3f, 5f, 7f, 9f, 11f, 13f }; // Indexes 0-5
    private readonly int[] verutaCountLevels = { 1, 3, 4, 5, 6, 7 }; // Indexes 0-5

    /// <summary>
    /// Current levels, where 0 is the base. They are persisted under the keys used in SaveUpgrades.
    /// </summary>
    private int appleUpgradeLevel;
    private int energyUpgradeLevel;
    private int wheelsUpgradeLevel;
    private int nitroatsUpgradeLevel;
    private int verutaUpgradeLevel;

    private void Awake()
    {
        // A later duplicate, for example from reloading a scene that contains a manager, destroys
        // its whole GameObject and returns before touching Instance. The first manager and its
        // loaded levels are kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // Only the surviving instance loads levels.
        LoadUpgrades();
        Debug.Log($"UpgradeManager Awake: Apple Level = {appleUpgradeLevel}, Energy Level = {energyUpgradeLevel}, Wheels Level = {wheelsUpgradeLevel}, Nitroats Level = {nitroatsUpgradeLevel}, Veruta Level = {verutaUpgradeLevel}");
    }

    // Apple Upgrade Methods
    public int GetAppleEnergy() => appleEnergyLevels[appleUpgradeLevel];
    /// <summary>
    /// Raises the level by one unless it is already 5. For example, level 2 (15 energy) becomes
    /// level 3 (20 energy), and all five levels are saved. At the cap it only logs.
    /// </summary>
    public void UpgradeApples()
    {
        if (appleUpgradeLevel < 5)
        {
            Debug.Log($"Before upgrade: Apple Level = {appleUpgradeLevel}");
            appleUpgradeLevel++;
            SaveUpgrades();
            Debug.Log($"After upgrade: Apple Level = {appleUpgradeLevel}, Energy: {GetAppleEnergy()}");
        }
        else
        {
            Debug.Log("Apple upgrade at max level!");
        }
    }
    public int GetAppleUpgradeLevel() => appleUpgradeLevel;
    /// <summary>
    /// Prices the level after the current one: at level 0 it asks PriceManager for level 1.
    /// </summary>
    public int GetAppleUpgradeCost() => PriceManager.Instance.GetAppleUpgradePrice(appleUpgradeLevel + 1);

    // Energy Upgrade Methods (Horse Energy)
    public float GetEnergyValue() => horseEnergyLevels[energyUpgradeLevel];
    /// <summary>
    /// Same pattern as UpgradeApples: level 0 (100) goes to level 1 (110).
    /// </summary>
    public void UpgradeEnergy()
    {
        if (energyUpgradeLevel < 5)
        {
            Debug.Log($"Before upgrade: Energy Level = {energyUpgradeLevel}");
            energyUpgradeLevel++;
            SaveUpgrades();
            Debug.Log($"After upgrade: Energy Level = {energyUpgradeLevel}, Horse Energy: {GetEnergyValue()}");
        }
        else
        {
            Debug.Log("Energy upgrade at max level!");
        }
    }
    public int GetEnergyUpgradeLevel() => energyUpgradeLevel;
    public int GetEnergyUpgradeCost() => PriceManager.Instance.GetEnergyUpgradePrice(energyUpgradeLevel + 1);

    // Wheels Upgrade Methods
    public int GetWheelsRepairValue() => wheelsRepairLevels[wheelsUpgradeLevel];
    /// <summary>
    /// Same pattern, for example level 4 (+35 repair) goes to level 5 (+40).
    /// </summary>
    public void UpgradeWheels()
    {
        if (wheelsUpgradeLevel < 5)
        {
            Debug.Log($"Before upgrade: Wheels Level = {wheelsUpgradeLevel}");
            wheelsUpgradeLevel++;
            SaveUpgrades();
            Debug.Log($"After upgrade: Wheels Level = {wheelsUpgradeLevel}, Repair Value: {GetWheelsRepairValue()}");
        }
        else
        {
            Debug.Log("Wheels upgrade at max level!");
        }
    }
    public int GetWheelsUpgradeLevel() => wheelsUpgradeLevel;
    public int GetWheelsUpgradeCost() => PriceManager.Instance.GetWheelsUpgradePrice(wheelsUpgradeLevel + 1);

    // Nitroats Upgrade Methods
    public float GetNitroatsDuration() => nitroatsDurationLevels[nitroatsUpgradeLevel];
    /// <summary>
    /// Same pattern, for example level 0 (3 s) goes to level 1 (5 s).
    /// </summary>
    public void UpgradeNitroats()
    {
        if (nitroatsUpgradeLevel < 5)
        {
            Debug.Log($"Before upgrade: Nitroats Level = {nitroatsUpgradeLevel}");
            nitroatsUpgradeLevel++;
            SaveUpgrades();
            Debug.Log($"After upgrade: Nitroats Level = {nitroatsUpgradeLevel}, Duration: {GetNitroatsDuration()}s");
        }
        else
        {
            Debug.Log("Nitroats upgrade at max level!");
        }
    }
    public int GetNitroatsUpgradeLevel() => nitroatsUpgradeLevel;
    public int GetNitroatsUpgradeCost() => PriceManager.Instance.GetNitroatsUpgradePrice(nitroatsUpgradeLevel + 1);

    // Veruta Upgrade Methods
    public int GetVerutaCount() => verutaCountLevels[verutaUpgradeLevel];
    /// <summary>
    /// Same pattern, for example level 0 (count 1) goes to level 1 (count 3).
    /// </summary>
    public void UpgradeVeruta()
    {
        if (verutaUpgradeLevel < 5)
        {
            Debug.Log($"Before upgrade: Veruta Level = {verutaUpgradeLevel}");
            verutaUpgradeLevel++;
            SaveUpgrades();
            Debug.Log($"After upgrade: Veruta Level = {verutaUpgradeLevel}, Count: {GetVerutaCount()}");
        }
        else
        {
            Debug.Log("Veruta upgrade at max level!");
        }
    }
    public int GetVerutaUpgradeLevel() => verutaUpgradeLevel;
    public int GetVerutaUpgradeCost() => PriceManager.Instance.GetVerutaUpgradePrice(verutaUpgradeLevel + 1);

    /// <summary>
    /// After a reset the getters return the first table entries: 10 apple energy, 100 horse energy,
    /// 10 repair, 3 s and a count of 1.
    /// </summary>
    public void ResetUpgrades()
    {
        appleUpgradeLevel = 0;
        energyUpgradeLevel = 0;
        wheelsUpgradeLevel = 0;
        nitroatsUpgradeLevel = 0;
        verutaUpgradeLevel = 0;
        SaveUpgrades();
        Debug.Log("All upgrades reset to Level 0");
    }

    /// <summary>
    /// Writes all five levels on every change. PlayerPrefs.Save then flushes them so that a
    /// level-up survives a quit or crash.
    /// </summary>
    private void SaveUpgrades()
    {
        PlayerPrefs.SetInt("AppleUpgradeLevel", appleUpgradeLevel);
        PlayerPrefs.SetInt("EnergyUpgradeLevel", energyUpgradeLevel);
        PlayerPrefs.SetInt("WheelsUpgradeLevel", wheelsUpgradeLevel);
        PlayerPrefs.SetInt("NitroatsUpgradeLevel", nitroatsUpgradeLevel);
        PlayerPrefs.SetInt("VerutaUpgradeLevel", verutaUpgradeLevel);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Missing keys default to 0. Loaded values are used as stored, with no clamping to 0 to 5.
    /// </summary>
    private void LoadUpgrades()
    {
        appleUpgradeLevel = PlayerPrefs.GetInt("AppleUpgradeLevel", 0);
        energyUpgradeLevel = PlayerPrefs.GetInt("EnergyUpgradeLevel", 0);
        wheelsUpgradeLevel = PlayerPrefs.GetInt("WheelsUpgradeLevel", 0);
        nitroatsUpgradeLevel = PlayerPrefs.GetInt("NitroatsUpgradeLevel", 0);
        verutaUpgradeLevel = PlayerPrefs.GetInt("VerutaUpgradeLevel", 0);
    }
}
