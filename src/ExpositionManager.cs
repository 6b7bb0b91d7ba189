/*
 * Shows an exposition panel and then leaves for the "Hallway" scene. Start adds this object's own
 * AudioSource and hides the panel. ShowExposition shows the panel and unlocks the cursor so it can
 * be clicked. StartGameWithFade plays the door sound and builds a full-screen black overlay at
 * runtime. It fades that overlay in, resets GameState.HasCompletedNursery and loads the scene.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class ExpositionManager : MonoBehaviour
{
    [Header("Экспозиция")]
    [SerializeField] private GameObject expositionPanel;
    [SerializeField] private TextMeshProUGUI expositionText;
    
    [Header("Звук двери")]
    [SerializeField] private AudioClip doorSound;
    [SerializeField] private float soundVolume = 1f;
    
    [Header("Затемнение")]
    [SerializeField] private float fadeDuration = 1.5f;
    
    private AudioSource audioSource;
    
    void Start()
    {
        // The AudioSource is created here, so FadeAndStart can play the sound only after Start has
        // run.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        // The volume is copied once; later changes to soundVolume do not reach the source.
        audioSource.volume = soundVolume;
        
        if (expositionPanel != null)
            expositionPanel.SetActive(false);
    }
    
    public void ShowExposition()
    {
        if (expositionPanel != null)
            expositionPanel.SetActive(true);
        
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    
    public void HideExposition()
    {
        if (expositionPanel != null)
            expositionPanel.SetActive(false);
    }
    
    public void StartGameWithFade()
    {
        StartCoroutine(FadeAndStart());
    }
    
    private IEnumerator FadeAndStart()
    {
        if (doorSound != null && audioSource != null)
            audioSource.PlayOneShot(doorSound);
        
        // A fresh overlay is built on each call. It belongs to the current scene and goes away
        // with the LoadScene below.
        GameObject fadeObject = new GameObject("FadeImage");
        Canvas canvas = fadeObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        UnityEngine.UI.Image img = fadeObject.AddComponent<UnityEngine.UI.Image>();
        img.color = Color.black;
        
        img.rectTransform.anchorMin = Vector2.zero;
        img.rectTransform.anchorMax = Vector2.one;
        // Anchors from 0 to 1 with a zero sizeDelta stretch the image over the whole canvas.
        img.rectTransform.sizeDelta = Vector2.zero;
        
        float elapsed = 0;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // Example: with a 1.5 s fade, 0.75 s gives alpha 0.5. The overlay is then set to solid
            // black after the loop.
            float alpha = elapsed / fadeDuration;
            img.color = new Color(0, 0, 0, alpha);
            yield return null;
        }
        
        img.color = Color.black;
        yield return new WaitForSeconds(0.3f);
        
        // The flag is reset before the load, so the new scene starts with HasCompletedNursery
        // false.
        GameState.HasCompletedNursery = false;
        SceneManager.LoadScene("Hallway");
    }
}
