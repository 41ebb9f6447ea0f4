/*
 * Keeps two pools of TextMeshPro objects, one per prefab, parented to a canvas so floating
 * messages are reused rather than created each time. A text counts as free when its GameObject is
 * inactive. The Get methods activate and return the first free one, creating another if none is
 * free, and ReturnText deactivates it again. Pools are filled in Start; a request before then
 * simply creates a new text.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class MessagePoolManager : MonoBehaviour
{
    [SerializeField] private GameObject gravitasTextPrefab;
    [SerializeField] private GameObject boostTextPrefab;
    [SerializeField] private int gravitasPoolSize = 5;
    [SerializeField] private int boostPoolSize = 5;
    [SerializeField] private Canvas canvas;

    private List<TMP_Text> gravitasPool = new List<TMP_Text>();
    private List<TMP_Text> boostPool = new List<TMP_Text>();

    void Start()
    {
        if (canvas == null)
        {
            canvas = FindFirstObjectByType<Canvas>();
        }
        if (canvas == null)
        {
            Debug.LogError("No Canvas found for MessagePoolManager!");
        }

        // Initialize pools
        for (int i = 0; i < gravitasPoolSize; i++)
        {
            TMP_Text text = CreatePooledText(gravitasTextPrefab);
            gravitasPool.Add(text);
        }
        for (int i = 0; i < boostPoolSize; i++)
        {
            TMP_Text text = CreatePooledText(boostTextPrefab);
            boostPool.Add(text);
        }
    }

    private TMP_Text CreatePooledText(GameObject prefab)
    {
        // Created at the origin under the canvas and deactivated at once, which marks it free.
        GameObject textObj = Instantiate(prefab, Vector3.zero, Quaternion.identity, canvas.transform);
        TMP_Text text = textObj.GetComponent<TMP_Text>();
        textObj.SetActive(false);
        return text;
    }

    /// <summary>
    /// Scans for the first inactive text; when all are in use the pool grows by one and never
    /// shrinks.
    /// </summary>
    public TMP_Text GetGravitasText()
    {
        foreach (var text in gravitasPool)
        {
            if (!text.gameObject.activeSelf)
            {
                text.gameObject.SetActive(true);
                return text;
            }
        }
        // Expand pool if needed
        TMP_Text newText = CreatePooledText(gravitasTextPrefab);
        gravitasPool.Add(newText);
        Debug.LogWarning($"Gravitas pool expanded to {gravitasPool.Count}");
        return newText;
    }

    public TMP_Text GetBoostText()
    {
        foreach (var text in boostPool)
        {
            if (!text.gameObject.activeSelf)
            {
                text.gameObject.SetActive(true);
                return text;
            }
        }
        // Expand pool if needed
        TMP_Text newText = CreatePooledText(boostTextPrefab);
        boostPool.Add(newText);
        Debug.LogWarning($"Boost pool expanded to {boostPool.Count}");
        return newText;
    }

    /// <summary>
    /// Alpha is reset to 1 because callers may fade it; returning a text twice just deactivates it
    /// again.
    /// </summary>
    public void ReturnText(TMP_Text text)
    {
        text.gameObject.SetActive(false);
        text.alpha = 1f; // Reset alpha for reuse
    }

    /// <summary>
    /// Counts boost texts currently in use, meaning active ones.
    /// </summary>
    public int GetActiveBoostCount()
    {
        int count = 0;
        foreach (var text in boostPool)
        {
            if (text.gameObject.activeSelf)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller's changes affect the pool itself.
    /// </summary>
    public List<TMP_Text> GetGravitasPool()
    {
        return gravitasPool;
    }
}
