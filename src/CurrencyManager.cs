using UnityEngine;

/// <summary>
/// Scene-persistent wallet. Gravitas is the lifetime total that GameManager saves under
/// "TotalGravitas"; Denarii are bought from the banker and spent on upgrades.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager Instance { get; private set; }

    private int gravitas;
    private int denarii;

    private void Awake()
    {
        // The first instance wins; a later copy, such as the one in a reloaded menu scene,
        // destroys its own GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        LoadCurrency();
    }

    /// <summary>
    /// Reads both balances again, so Gravitas earned in a race shows once back in the menu.
    /// </summary>
    public void LoadCurrency()
    {
        gravitas = PlayerPrefs.GetInt("TotalGravitas", 0);
        denarii = PlayerPrefs.GetInt("Denarii", 0);
    }

    public int GetGravitas() => gravitas;
    public int GetDenarii() => denarii;

    public void AddGravitas(int amount)
    {
        gravitas += amount;
        SaveCurrency();
    }

    public void AddDenarii(int amount)
    {
        denarii += amount;
        SaveCurrency();
    }

    /// <summary>
    /// Takes the amount only when the balance covers it; otherwise nothing changes.
    /// </summary>
    public bool SpendGravitas(int amount)
    {
        if (gravitas < amount) return false;
        gravitas -= amount;
        SaveCurrency();
        return true;
    }

    public bool SpendDenarii(int amount)
    {
        if (denarii < amount) return false;
        denarii -= amount;
        SaveCurrency();
        return true;
    }

    public void ResetCurrency()
    {
        gravitas = 0;
        denarii = 0;
        SaveCurrency();
    }

    /// <summary>
    /// Adds enough Gravitas for one conversion at the banker, and some Denarii.
    /// </summary>
    public void DebugAddCurrency()
    {
        gravitas += 1000;
        denarii += 100;
        SaveCurrency();
        Debug.Log($"Debug currency added. Gravitas: {gravitas}, Denarii: {denarii}");
    }

    private void SaveCurrency()
    {
        PlayerPrefs.SetInt("TotalGravitas", gravitas);
        PlayerPrefs.SetInt("Denarii", denarii);
        PlayerPrefs.Save();
    }
}
