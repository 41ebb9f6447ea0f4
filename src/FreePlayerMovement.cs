using UnityEngine;

/// <summary>
/// Empty behaviour with no logic. Attaching it has no effect.
/// </summary>
public class FreePlayerMovement : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
