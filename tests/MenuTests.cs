/*
 * Checks the main menu's start-up state, its results text, its reset and quit confirmations, and
 * how StartGame chooses between an exposition and the Hallway scene. Each test calls Host.Reset
 * and then sets PlayerPrefs or GameState before Menu() builds the menu. That way the values are in
 * place before the menu's first frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    GameObject credits, reset, results, resetWarning, quitWarning;
    TextMeshProUGUI resultsText;

    /// <summary>
    /// Returns a menu wired by field name to fresh objects. The test fields keep those objects so
    /// the tests can inspect them afterwards.
    /// </summary>
    MainMenu Menu()
    {
        MainMenu menu = Stage.Add<MainMenu>("Menu");
        credits = Stage.Make(); reset = Stage.Make(); results = Stage.Make();
        resetWarning = Stage.Make(); quitWarning = Stage.Make();
        resultsText = Stage.Add<TextMeshProUGUI>();
        // Every panel starts active, so a panel that is off after the frame was hidden by MainMenu
        // itself.
        foreach (GameObject go in new[] { credits, reset, results, resetWarning, quitWarning }) go.SetActive(true);
        Stage.Wire(menu, ("creditsButton", credits), ("resetProgressButton", reset), ("resultsPanel", results), ("resultsText", resultsText),
            ("resetWarningPanel", resetWarning), ("quitWarningPanel", quitWarning));
        menu.gameObject.SetActive(true);
        Host.Frame();
        return menu;
    }

    [Fact]
    public void FirstRunHidesWhatOnlyACompletedGameShows()
    {
        Host.Reset();
        Menu();
        // With no completion saved, all five panels are hidden, and the menu has set the
        // frame-rate cap to 90.
        Assert.False(credits.activeSelf || reset.activeSelf || results.activeSelf || resetWarning.activeSelf || quitWarning.activeSelf);
        Assert.Equal(90, Application.targetFrameRate);
    }

    /// <summary>
    /// Thirteen of 13 gives the full-mobile line, zero gives the found-nothing line, and any other
    /// count gives the count over the total. EndsWith lets the text carry a lead-in before that
    /// ending.
    /// </summary>
    [Theory]
    [InlineData(13, "Мобиль собран: 13 / 13")]
    [InlineData(0, "Ты не нашёл ни одного оригами...")]
    [InlineData(5, "Собрано оригами: 5 / 13")]
    public void CompletedGameShowsResultsByHowManyWereCollected(int collected, string ending)
    {
        Host.Reset();
        PlayerPrefs.SetInt("GameCompleted", 1);
        PlayerPrefs.SetInt("CollectedOrigamiCount", collected);
        PlayerPrefs.SetInt("TotalOrigamiCount", 13);
        Menu();
        Assert.True(credits.activeSelf && reset.activeSelf && results.activeSelf);
        Assert.EndsWith(ending, resultsText.text);
    }

    [Fact]
    public void ResetAndQuitAskFirst()
    {
        Host.Reset();
        PlayerPrefs.SetInt("GameCompleted", 1);
        PlayerPrefs.SetInt("CollectedOrigamiCount", 4);
        PlayerPrefs.SetInt("TotalOrigamiCount", 13);
        // This setting lies outside the progress keys, so the test can show that a reset removes
        // only the three progress keys.
        PlayerPrefs.SetFloat("MouseSensitivity", 2f);
        MainMenu menu = Menu();

        menu.RequestResetProgress();
        Assert.True(resetWarning.activeSelf);
        // Cancelling hides the warning and leaves the saved progress untouched.
        menu.CancelReset();
        Assert.False(resetWarning.activeSelf);
        Assert.True(PlayerPrefs.HasKey("GameCompleted"));
        menu.RequestResetProgress();
        // Confirming clears the three progress keys and hides every panel that a completed game
        // showed.
        menu.ConfirmReset();
        Assert.False(resetWarning.activeSelf || credits.activeSelf || reset.activeSelf || results.activeSelf);
        Assert.False(PlayerPrefs.HasKey("GameCompleted") || PlayerPrefs.HasKey("CollectedOrigamiCount") || PlayerPrefs.HasKey("TotalOrigamiCount"));
        Assert.True(PlayerPrefs.HasKey("MouseSensitivity"));

        // Quitting works the same way: the warning comes first, and Host.Quit is set only after
        // ConfirmQuit.
        menu.RequestQuitGame();
        Assert.True(quitWarning.activeSelf);
        menu.CancelQuit();
        Assert.False(quitWarning.activeSelf || Host.Quit);
        menu.ConfirmQuit();
        Assert.True(Host.Quit);
    }

    [Fact]
    public void StartGameOpensTheExpositionWhenThereIsOne()
    {
        Host.Reset();
        MainMenu menu = Menu();
        // The exposition is created after the menu's first frame. Its own first frame hides its
        // panel, which StartGame must then show again.
        ExpositionManager exposition = Stage.Add<ExpositionManager>("Exposition");
        GameObject panel = Stage.Make("Panel");
        panel.SetActive(true);
        Host.Set(exposition, "expositionPanel", panel);
        exposition.gameObject.SetActive(true);
        Host.Frame();
        Assert.False(panel.activeSelf);
        // Locks and hides the cursor, so the test can see StartGame release it for the exposition.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        menu.StartGame();
        Assert.True(panel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        // The ?? covers a Scene whose name is null. The check passes whether no scene was loaded
        // or the name is empty, and fails only if StartGame loaded a named scene.
        Assert.Equal("", SceneManager.GetActiveScene().name ?? "");
    }

    [Fact]
    public void StartGameWithoutExpositionGoesToTheHallway()
    {
        Host.Reset();
        // Set beforehand so the test shows that StartGame clears it when going straight to the
        // Hallway.
        GameState.HasCompletedNursery = true;
        Menu().StartGame();
        Assert.Equal("Hallway", SceneManager.GetActiveScene().name);
        Assert.False(GameState.HasCompletedNursery);
    }
}
