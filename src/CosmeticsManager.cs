using System;
using UnityEngine;

/// <summary>
/// Scene-persistent list of the chariot skins; whether each one is unlocked is kept in
/// PlayerPrefs.
/// </summary>
public class CosmeticsManager : MonoBehaviour
{
    public static CosmeticsManager Instance { get; private set; }

    [Serializable]
    public class CosmeticItem
    {
        public string name; // Material name of the skin
        public bool unlockedByDefault;
    }

    [SerializeField] private CosmeticItem[] chariotSkins = new CosmeticItem[0];

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Only chariot skins exist; any other type has none.
    /// </summary>
    public CosmeticItem[] GetAllCosmetics(string type) => type == "chariot" ? chariotSkins : new CosmeticItem[0];

    public bool IsCosmeticUnlocked(string type, int index)
    {
        bool unlockedByDefault = GetAllCosmetics(type)[index].unlockedByDefault;
        return PlayerPrefs.GetInt($"CosmeticUnlocked_{type}_{index}", unlockedByDefault ? 1 : 0) == 1;
    }

    public void UnlockCosmetic(string type, int index) => SetUnlocked(type, index, true);

    public void LockCosmetic(string type, int index) => SetUnlocked(type, index, false);

    private void SetUnlocked(string type, int index, bool unlocked)
    {
        PlayerPrefs.SetInt($"CosmeticUnlocked_{type}_{index}", unlocked ? 1 : 0);
        PlayerPrefs.Save();
        Debug.Log($"Cosmetic {type} {index} {(unlocked ? "unlocked" : "locked")}");
    }
}
