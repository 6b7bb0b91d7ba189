/*
 * Handles pause, the exit prompt and master volume. Each Escape press does one thing: it closes
 * the journal, otherwise it closes the exit warning, otherwise it toggles pause. Nothing happens
 * while a dialogue is active. PauseGame stops scaled time and listener audio, shows the panel,
 * frees the cursor, disables mouse look and loops a heartbeat on its own AudioSource; ResumeGame
 * undoes each step. QuitToMainMenu restores time scale and audio before loading the menu, because
 * both are static and persist across scene loads.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class PauseManager : MonoBehaviour
{
    [Header("UI паузы")]
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject journalPanel;   // панель дневника
    [Header("Управление")]
    [SerializeField] private MouseLookNew mouseLook;
    [Header("Аудио")]
    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private string volumeParam = "MasterVolume";

    [Header("Пульс в паузе")]
    [SerializeField] private AudioClip pauseHeartbeatClip;
    [SerializeField, Range(0f, 1f)] private float pauseHeartbeatVolume = 0.25f;

    [Header("Предупреждение о выходе")]
    [SerializeField] private GameObject exitWarningPanel;

    private AudioSource pauseAudioSource;

    private bool isPaused = false;

    private void Awake()
    {
        // Создаём отдельный AudioSource для паузы
        pauseAudioSource = gameObject.AddComponent<AudioSource>();
        pauseAudioSource.loop = true;
        pauseAudioSource.playOnAwake = false;
        // The volume is read once here, so later changes to pauseHeartbeatVolume have no effect on
        // this source.
        pauseAudioSource.volume = pauseHeartbeatVolume;
        // Lets the heartbeat keep playing after PauseGame sets AudioListener.pause to true.
        pauseAudioSource.ignoreListenerPause = true;  
    }
    private void Start()
    {
        if (exitWarningPanel != null) exitWarningPanel.SetActive(false);
    }

    private void Update()
    {
        if (GameState.IsDialogueActive) return;

        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Сначала закрываем дневник, если он открыт
            if (journalPanel != null && journalPanel.activeSelf)
            {
                journalPanel.SetActive(false);
                // Returning here keeps one press from both closing a panel and toggling pause.
                return;
            }
            if (exitWarningPanel != null && exitWarningPanel.activeSelf)
            {
                exitWarningPanel.SetActive(false);
                return;
            }
            if (isPaused) ResumeGame();
            else PauseGame();
        }
    }

    public void PauseGame()
    {
        isPaused = true;
        Time.timeScale = 0f;
        AudioListener.pause = true; 
        pausePanel.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        if (mouseLook != null) mouseLook.enabled = false;
        if (pauseHeartbeatClip != null && pauseAudioSource != null)
        {
            pauseAudioSource.clip = pauseHeartbeatClip;
            pauseAudioSource.Play();
        }
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;
        AudioListener.pause = false;
        pausePanel.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        if (mouseLook != null) mouseLook.enabled = true;
        if (pauseAudioSource != null) pauseAudioSource.Stop();
    }

    public void RequestQuitToMainMenu()
    {
        if (exitWarningPanel != null)
            exitWarningPanel.SetActive(true);
        else
            QuitToMainMenu(); // если панели нет, выходим сразу
    }

    public void QuitToMainMenu()
    {
        Time.timeScale = 1f;
        AudioListener.pause = false;
        if (pauseAudioSource != null) pauseAudioSource.Stop();
        SceneManager.LoadScene("MainMenuScene");
    }
    public void CancelQuit()
    {
        if (exitWarningPanel != null)
            exitWarningPanel.SetActive(false);
    }

    public void SetVolume(float volume)
    {
        // Log10(0) would be negative infinity, so the floor of 0.001 maps to -60 dB; 1 gives 0 dB,
        // and 0.5 gives about -6 dB.
        if (volume <= 0.001f) volume = 0.001f;
        float dB = Mathf.Log10(volume) * 20f;
        audioMixer.SetFloat(volumeParam, dB);
        // Stores the linear value, not the decibels, under a key equal to the mixer parameter
        // name.
        PlayerPrefs.SetFloat(volumeParam, volume);
    }
}
