/*
 * Requests a 1920×1080 borderless full-screen window on Awake.
 */
using UnityEngine;

public class ForceResolution : MonoBehaviour
{
    void Awake()
    {
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }
}
