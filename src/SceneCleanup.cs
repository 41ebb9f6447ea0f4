using UnityEngine;

public class SceneCleanup : MonoBehaviour
{
    /// <summary>
    /// Runs in Awake so leftover menu UI is removed before other objects' Start in the race scene
    /// can find it.
    /// </summary>
    private void Awake()
    {
        // Destroy any leftover CanvasMainUI to avoid cross-contamination
        GameObject mainUI = GameObject.Find("CanvasMainUI");
        if (mainUI != null)
        {
            Debug.Log("SceneCleanup: Destroying leftover CanvasMainUI");
            Destroy(mainUI);
        }

        // Destroy any lingering UIManager to prevent interference
        UIManager uiManager = FindFirstObjectByType<UIManager>();
        if (uiManager != null)
        {
            Debug.Log("SceneCleanup: Destroying leftover UIManager");
            Destroy(uiManager.gameObject);
        }
    }
}
