/*
 * Runs the main menu. On start it reads the completion flag and origami counts from PlayerPrefs,
 * decides whether the credits button, reset button and results panel appear, and fills the results
 * text from those counts. The public methods are button handlers. Reset and quit each go through a
 * confirmation panel: the Request method shows it, Cancel hides it and Confirm acts on it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class MainMenu : MonoBehaviour
{
    [Header("Кнопки меню")]
    [SerializeField] private GameObject creditsButton;
    [SerializeField] private GameObject resetProgressButton;

    [Header("Экран результатов")]
    [SerializeField] private GameObject resultsPanel;
    [SerializeField] private TextMeshProUGUI resultsText;

    [Header("Панели подтверждения")]
    [SerializeField] private GameObject resetWarningPanel;   // Панель сброса прогресса
    [SerializeField] private GameObject quitWarningPanel;    // Панель выхода из игры

    // Ключи PlayerPrefs
    private const string GAME_COMPLETED_KEY = "GameCompleted";
    private const string COLLECTED_KEY = "CollectedOrigamiCount";
    private const string TOTAL_KEY = "TotalOrigamiCount";

    void Start()
    {
        Application.targetFrameRate = 90;

        Shader.WarmupAllShaders();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Скрываем панели подтверждения
        if (resetWarningPanel != null) resetWarningPanel.SetActive(false);
        if (quitWarningPanel != null) quitWarningPanel.SetActive(false);

        // Completion counts only when the stored value is exactly 1; a missing key reads as 0, so
        // a fresh install shows none of the post-game elements.
        bool completed = PlayerPrefs.GetInt(GAME_COMPLETED_KEY, 0) == 1;

        if (creditsButton != null)
            creditsButton.SetActive(completed);

        if (resetProgressButton != null)
            resetProgressButton.SetActive(completed);

        if (resultsPanel != null)
            resultsPanel.SetActive(completed);

        if (completed)
            UpdateResultsText();
    }

    void UpdateResultsText()
    {
        if (resultsText == null) return;

        int collected = PlayerPrefs.GetInt(COLLECTED_KEY, 0);
        // A missing total key falls back to 13.
        int total = PlayerPrefs.GetInt(TOTAL_KEY, 13);

        // Picks one of three endings by count: everything found (13 / 13, or any count at or above
        // the total), nothing found, or anything in between, such as 5 / 13.
        if (collected >= total)
        {
            resultsText.text = "<color=#AAAAAA><i>Я не знал, как сложить свою жизнь.\nНо я сложил её мобиль.\nИ колыбельная наконец смолкла.</i></color>\n\n" +
                               $"Мобиль собран: {collected} / {total}";
        }
        else if (collected == 0)
        {
            resultsText.text = "<color=#AAAAAA><i>Я так и не узнал, что она хотела оставить.\nТолько пепел.</i></color>\n\nТы не нашёл ни одного оригами...";
        }
        else
        {
            resultsText.text = "<color=#AAAAAA><i>Она хотела собрать его к его рождению.\nНе успела. И я тоже.</i></color>\n\n" +
                               $"Собрано оригами: {collected} / {total}";
        }
    }

    // --- Методы для кнопок ---
    public void StartGame()
    {
        // If the scene has an ExpositionManager, starting the game is handed to it. Only without
        // one does the menu clear HasCompletedNursery and load Hallway directly.
        var exposition = Object.FindFirstObjectByType<ExpositionManager>();
        if (exposition != null)
        {
            exposition.ShowExposition();
        }
        else
        {
            GameState.HasCompletedNursery = false;
            SceneManager.LoadScene("Hallway");
        }
    }

    public void OpenCredits()
    {
        SceneManager.LoadScene("CreditsScene");
    }

    // --- Сброс прогресса с подтверждением ---
    public void RequestResetProgress()
    {
        if (resetWarningPanel != null)
            resetWarningPanel.SetActive(true);
    }

    public void CancelReset()
    {
        if (resetWarningPanel != null)
            resetWarningPanel.SetActive(false);
    }

    public void ConfirmReset()
    {
        if (resetWarningPanel != null)
            resetWarningPanel.SetActive(false);

        // Once these keys are deleted, the next Start reads the defaults: not completed, 0
        // collected, total 13.
        PlayerPrefs.DeleteKey(GAME_COMPLETED_KEY);
        PlayerPrefs.DeleteKey(COLLECTED_KEY);
        PlayerPrefs.DeleteKey(TOTAL_KEY);
        PlayerPrefs.Save();

        // The post-game elements are hidden right away, so the menu matches the reset state
        // without reloading the scene.
        if (creditsButton != null)
            creditsButton.SetActive(false);

        if (resetProgressButton != null)
            resetProgressButton.SetActive(false);

        if (resultsPanel != null)
            resultsPanel.SetActive(false);

        Debug.Log("Прогресс сброшен.");
    }

    // --- Выход из игры с подтверждением ---
    public void RequestQuitGame()
    {
        if (quitWarningPanel != null)
            quitWarningPanel.SetActive(true);
    }

    public void CancelQuit()
    {
        if (quitWarningPanel != null)
            quitWarningPanel.SetActive(false);
    }

    public void ConfirmQuit()
    {
        // Application.Quit has no effect in the editor, only in a built player.
        Application.Quit();
    }
}
