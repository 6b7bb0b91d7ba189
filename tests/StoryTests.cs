/*
 * Drives the story's scripted sequences from start to end: the exposition fade into the hallway,
 * the one-time headphones notice, the nursery and final panics, the ending dialogue and epilogue,
 * timed dialogue, the credits, and small screen effects. Each test resets the shared world, builds
 * inactive objects through Stage, sets their serialized fields by name with Stage.Wire, then
 * activates them and advances time in measured steps, checking state between the steps. Static
 * flags on GameState and SubtitleManager outlive any one object, so tests set them explicitly
 * before a sequence starts. The nested Panic class holds what both panic controllers work on, and
 * its FadeAndTeleport checks their shared timeline.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
    /// <summary>
    /// Read at each use rather than cached, so a test run after Host.Reset gets the keyboard that
    /// is current at that point.
    /// </summary>
    static Keyboard Keys => Keyboard.current;

    [Fact]
    public void TheExpositionShowsAndFadesIntoTheHallway()
    {
        Host.Reset();
        // Set true here so the end of the test can show that starting the game with the fade
        // clears it again.
        GameState.HasCompletedNursery = true;
        GameObject panel = new GameObject("Panel");
        AudioClip door = Stage.Clip("door");
        // Both fields are wired before activation so the manager's start-up sees them. The panel
        // is created active, and the first frame is expected to hide it.
        ExpositionManager exposition = Stage.Wire(Stage.Add<ExpositionManager>(), ("expositionPanel", panel), ("doorSound", door));
        exposition.gameObject.SetActive(true);
        Host.Frame();
        Assert.False(panel.activeSelf);
        // The cursor is locked and hidden first, so ShowExposition is seen to release and show it
        // rather than just leave it as it was.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        exposition.ShowExposition();
        Assert.True(panel.activeSelf && Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        exposition.HideExposition();
        Assert.False(panel.activeSelf);

        // Plays the door clip once at full volume, then fades a black overlay in and loads the
        // Hallway scene only after the screen has stayed black for a while.
        exposition.StartGameWithFade();
        Assert.Equal(new[] { (door, 1f) }, Host.Heard.ToArray());
        // The test has made no other Image, so the first one found is the overlay created by
        // StartGameWithFade.
        Image black = Object.FindFirstObjectByType<Image>();
        // An alpha near 0.5 at 0.75 s means the fade to black lasts about 1.5 s.
        Host.Run(0.75f);
        Assert.InRange(black.color.a, 0.45f, 0.55f);
        Host.Run(0.8f);
        Assert.Equal(Color.black, black.color);
        // At 1.55 s the screen is fully black but the scene has not changed yet. The load comes
        // within the next 0.3 s and also clears HasCompletedNursery.
        Assert.NotEqual("Hallway", SceneManager.GetActiveScene().name);
        Host.Run(0.3f);
        Assert.Equal("Hallway", SceneManager.GetActiveScene().name);
        Assert.False(GameState.HasCompletedNursery);
    }

    [Fact]
    public void TheHeadphonesNoticeShowsOnceAndWaitsBeforeItCanBeDismissed()
    {
        Host.Reset();
        GameObject panel = new GameObject("Panel");
        Image indicator = Stage.Ui<Image>();
        CanvasGroup group = indicator.gameObject.AddComponent<CanvasGroup>();
        HeadphonesWarning notice = Stage.Wire(Stage.Add<HeadphonesWarning>(), ("warningPanel", panel), ("continueIndicator", indicator), ("continueIndicatorGroup", group));
        notice.gameObject.SetActive(true);
        // With time scale at zero the notice must still show, wait and pulse, so its timing is
        // expected not to depend on scaled time.
        Time.timeScale = 0f;
        Host.Frame();
        // The first frame shows the panel and frees the cursor. The continue indicator stays
        // hidden until the wait is over.
        Assert.True(panel.activeSelf && Cursor.visible);
        Assert.False(indicator.gameObject.activeSelf);

        Host.Run(0.5f);
        // Space pressed at 0.5 s is ignored: the panel stays up because the indicator has not
        // appeared yet.
        Stage.Press(Keys.spaceKey);
        Assert.True(panel.activeSelf);
        // By 1.55 s in total the indicator is shown, so dismissal becomes possible somewhere
        // between 0.5 s and 1.55 s.
        Host.Run(1.05f);
        Assert.True(indicator.gameObject.activeSelf);
        Host.Run(0.3f);
        // 0.3 s later the indicator's group is fading in, with alpha between 0.3 and 0.7.
        Assert.InRange(group.alpha, 0.3f, 0.7f);
        Host.Run(0.4f);
        // Over 300 frames the indicator's scale must dip below 0.85 and rise above 1.15 while
        // alpha never drops under 0.3. low and high start at 1 and 0 so the first sample replaces
        // them.
        float low = 1f, high = 0f;
        for (int i = 0; i < 300; i++, Host.Frame())
        {
            low = System.Math.Min(low, indicator.transform.localScale.x);
            high = System.Math.Max(high, indicator.transform.localScale.x);
            Assert.InRange(group.alpha, 0.3f, 1f);
        }
        Assert.True(low < 0.85f && high > 1.15f);
        // Enter, once the indicator is showing, hides both the panel and the indicator.
        Stage.Press(Keys.enterKey);
        Assert.False(panel.activeSelf || indicator.gameObject.activeSelf);

        // A second warning in the same run keeps its panel hidden, so having shown once is
        // remembered beyond the first instance.
        GameObject later = new GameObject("Later panel");
        Stage.Wire(Stage.Add<HeadphonesWarning>(), ("warningPanel", later)).gameObject.SetActive(true);
        Host.Frame();
        Assert.False(later.activeSelf);
    }

    /// <summary>What a panic sequence works on: the player with heart and shake, subtitles, the vignette, the kitchen.</summary>
    class Panic
    {
        /// <summary>
        /// Field initializers run before the constructor, so the rig, subtitles, vignette, kitchen
        /// and beat clip all exist when the constructor wires the heartbeat.
        /// </summary>
        public Rig rig = new Rig();
        public HeartbeatController heart;
        public CameraShake shake;
        public TextMeshProUGUI subtitle = Stage.Subtitles();
        public Image vignette = Stage.Ui<Image>();
        public Transform kitchen = new GameObject("Kitchen").transform;
        public AudioClip beat = Stage.Clip("beat", 0.1f);

        public Panic()
        {
            // The heartbeat and camera shake are added before rig.Start activates the player, so
            // they wake together with it.
            heart = Stage.Wire(Stage.Heart(rig.player, beat), ("darkThreshold", -1f));
            shake = rig.camera.AddComponent<CameraShake>();
            rig.Start();
            // FadeAndTeleport checks the player's position and heading against this point at
            // (10,0,10) with a yaw of 180 degrees.
            kitchen.position = new Vector3(10, 0, 10);
            kitchen.rotation = Quaternion.Euler(0, 180, 0);
            // IsPanicking is static, so it is cleared here and the sequence under test can be seen
            // to set it.
            GameState.IsPanicking = false;
        }

        /// <summary>
        /// Sets the six fields both panic controllers share. A caller adds any controller-specific
        /// fields with another Stage.Wire, as the final panic test does.
        /// </summary>
        public T Wire<T>(T controller) where T : Component => Stage.Wire(controller, ("heartbeat", heart), ("cameraShake", shake),
            ("playerMovement", rig.movement), ("playerBody", rig.player.transform), ("kitchenRespawnPoint", kitchen), ("vignetteImage", vignette));

        /// <summary>The sequence's start and its fade to black, then the teleport after the second given.</summary>
        public void FadeAndTeleport(float blackHold)
        {
            // Meant to be called right after the sequence starts: the panic flag is up, movement
            // is off and a heartbeat has already been heard.
            Assert.True(GameState.IsPanicking);
            Assert.False(rig.movement.enabled);
            Assert.True(Stage.WasHeard(beat));
            Host.Frame();
            // One frame later the camera has left its rest offset of (0,1.6,0), which shows the
            // shake is running.
            Assert.NotEqual(new Vector3(0, 1.6f, 0), rig.camera.transform.localPosition);
            // After 1.5 s the vignette is fully black. blackHold is how long the caller expects
            // black to last before the teleport: 1.05 s for the nursery and 1.55 s for the final
            // panic.
            Host.Run(1.5f);
            Assert.Equal(1f, vignette.color.a);
            Host.Run(blackHold);
            // The teleport puts the body on the kitchen point, turns it to 180 degrees and zeroes
            // both velocities, which the nursery test sets non-zero beforehand.
            Assert.Equal(new Vector3(10, 0, 10), rig.player.transform.position);
            Assert.Equal(180f, rig.player.transform.eulerAngles.y, 3);
            Assert.Equal(Vector3.zero, rig.body.linearVelocity);
            Assert.Equal(Vector3.zero, rig.body.angularVelocity);
            // The fade back takes about 1.5 s too: alpha near half at 0.75 s and zero by 1.55 s.
            // Movement comes back only once the fade ends.
            Host.Run(0.75f);
            Assert.InRange(vignette.color.a, 0.4f, 0.6f);
            Assert.False(rig.movement.enabled);
            Host.Run(0.8f);
            Assert.Equal(0f, vignette.color.a);
            Assert.True(rig.movement.enabled);
        }
    }

    [Fact]
    public void TheNurseryPanicTakesThePlayerToTheKitchenAndOpensTheParentsRoom()
    {
        Host.Reset();
        // Starts false so the test can see the sequence set it.
        GameState.HasCompletedNursery = false;
        Panic p = new Panic();
        // These four objects are created active. The activator is expected to hide all four on its
        // first frame and show them again when the nursery ends.
        GameObject[] room = { new GameObject("Lure"), new GameObject("Memory"), new GameObject("Ghost"), new GameObject("Room") };
        ParentsRoomActivator activator = Stage.Wire(Stage.Add<ParentsRoomActivator>(), ("audioLureParents", room[0]),
            ("memoryTriggerParents", room[1]), ("ghostParents", room[2]), ("parentsRoomGeo", room[3]));
        activator.gameObject.SetActive(true);
        NurseryPanicController nursery = p.Wire(Stage.Add<NurseryPanicController>());
        // Wired separately because Panic.Wire covers only the shared fields.
        Host.Set(nursery, "parentsRoomActivator", activator);
        nursery.gameObject.SetActive(true);
        Host.Frame();
        Assert.DoesNotContain(room, o => o.activeSelf);

        // Non-zero velocities let FadeAndTeleport see the teleport clear them.
        p.rig.body.linearVelocity = new Vector3(1, 0, 0);
        p.rig.body.angularVelocity = Vector3.one;
        nursery.StartPanicSequence();
        Assert.Equal("Комната растворяется. Я проваливаюсь в тишину.", p.subtitle.text);
        // A second call while the panic is running adds nothing: no subtitle is queued behind the
        // first one.
        nursery.StartPanicSequence();
        Assert.Equal(0, SubtitleManager.QueueCount);
        p.FadeAndTeleport(1.05f);
        Assert.True(GameState.HasCompletedNursery);
        Assert.False(GameState.IsPanicking);
        Assert.All(room, o => Assert.True(o.activeSelf));
        // Once the panic is over, the beat count must stop rising: no beats are heard in the
        // second after these 5 s.
        Host.Run(5f);
        int beats = Stage.TimesHeard(p.beat);
        Host.Run(1f);
        Assert.Equal(beats, Stage.TimesHeard(p.beat));

        // A new activator created while HasCompletedNursery is already true shows the parents'
        // room on its own first frame, without any panic.
        GameObject geo = new GameObject("Room again");
        geo.SetActive(false);
        Stage.Wire(Stage.Add<ParentsRoomActivator>(), ("parentsRoomGeo", geo)).gameObject.SetActive(true);
        Host.Frame();
        Assert.True(geo.activeSelf);
    }

    [Fact]
    public void TheFinalPanicEndsWithAKnockDaylightAndTheOpenDoor()
    {
        Host.Reset();
        Panic p = new Panic();
        AudioClip knock = Stage.Clip("knock");
        // Stage.Make objects start inactive, so the sequence is expected to switch on daylight,
        // lure and door. Dust and post start active so the sequence can be seen to switch them
        // off.
        GameObject effect = new GameObject("Dust"), post = new GameObject("Post"), daylight = Stage.Make("Daylight"), lure = Stage.Make("Lure"), door = Stage.Make("Door");
        Light sun = daylight.AddComponent<Light>();
        // The sun starts disabled at intensity zero, so the test can check that the sequence both
        // enables it and sets it to 2.
        sun.intensity = 0f;
        sun.enabled = false;
        Light footstep = p.rig.player.AddComponent<Light>();
        // Starting fog values. The ending is expected to move the density from 0.02 to 0.005 and
        // change the colour.
        RenderSettings.fogDensity = 0.02f;
        RenderSettings.fogColor = Color.black;
        FinalPanicController final = Stage.Wire(p.Wire(Stage.Add<FinalPanicController>()), ("knockSound", knock), ("audioLureFinalDoor", lure),
            ("finalDoorTrigger", door), ("effectsToDisable", new[] { effect }), ("postProcessObject", post), ("lightToEnable", daylight), ("playerFootstepLight", footstep));
        final.gameObject.SetActive(true);

        final.StartFinalPanic();
        p.FadeAndTeleport(1.55f);
        // After the fade back there is no knock by 1.3 s, but there is one by 1.45 s. The panic
        // ends and the daylight changes happen at that same moment.
        Host.Run(1.3f);
        Assert.False(Stage.WasHeard(knock) || daylight.activeSelf);
        Assert.True(GameState.IsPanicking);
        Host.Run(0.15f);
        Assert.True(Stage.WasHeard(knock));
        Assert.False(GameState.IsPanicking);
        Assert.Equal("Реальность. Громкая. Настоящая. Она не прощает тишины.", p.subtitle.text);
        Assert.False(effect.activeSelf || post.activeSelf || footstep.enabled);
        Assert.True(daylight.activeSelf && sun.enabled && lure.activeSelf && door.activeSelf);
        Assert.Equal(2f, sun.intensity);
        // The fog changes over about 2 s. After 1 s the density lies between 0.011 and 0.014, near
        // the midpoint 0.0125 of 0.02 and 0.005, and by 2.05 s it has reached 0.005.
        Host.Run(1f);
        Assert.InRange(RenderSettings.fogDensity, 0.011f, 0.014f);
        Host.Run(1.05f);
        Assert.Equal(0.005f, RenderSettings.fogDensity);
        // Only the red channel is compared, against a target colour built the same way.
        Assert.Equal(new Color(0.45f, 0.48f, 0.52f).r, RenderSettings.fogColor.r);
    }

    /// <summary>
    /// Builds an inactive dialogue system with current and previous message texts and a continue
    /// indicator. Each sits on its own active UI object and is handed back for assertions.
    /// </summary>
    static DialogueSystem Dialogue(out TextMeshProUGUI current, out TextMeshProUGUI previous, out Image indicator)
    {
        current = Stage.Ui<TextMeshProUGUI>();
        previous = Stage.Ui<TextMeshProUGUI>();
        indicator = Stage.Ui<Image>();
        return Stage.Wire(Stage.Add<DialogueSystem>("Dialogue"), ("currentMessage", current), ("previousMessage", previous), ("continueIndicator", indicator));
    }

    /// <summary>
    /// Runs twice. With only one of the two IDs collected the standard epilogue plays. With both
    /// collected the two-part extended epilogue plays.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheEndingPlaysTheDialogueAndTheEpilogueThenTheCredits(bool everyOrigami)
    {
        Host.Reset();
        GameState.IsDialogueActive = false;
        Rig rig = new Rig();
        HeartbeatController heart = Stage.Heart(rig.player, Stage.Clip("beat"));
        rig.Start();
        // There are two IDs in all, so the saved total is 2 and the saved collected count is 1 or
        // 2.
        CollectibleManager manager = Stage.Wire(Stage.Add<CollectibleManager>(), ("allCollectibleIDs", new[] { "rat", "crane" }));
        manager.gameObject.SetActive(true);
        manager.Collect("rat");
        if (everyOrigami) manager.Collect("crane");
        DialogueSystem dialogue = Dialogue(out TextMeshProUGUI current, out TextMeshProUGUI previous, out Image dots);
        int last = 0;
        // Counts OnLastMessageShown. It fires when the second and final line appears, not when the
        // dialogue closes.
        dialogue.OnLastMessageShown.AddListener(() => last++);
        dialogue.gameObject.SetActive(true);
        Image vignette = Stage.Ui<Image>(), background = Stage.Ui<Image>(), epilogueImage = Stage.Ui<Image>();
        // The vignette starts transparent, so the door sequence can be seen to darken it to full.
        vignette.color = new Color(0, 0, 0, 0);
        GameObject panel = new GameObject("Epilogue"), more = new GameObject("More"), lure = new GameObject("Lure");
        panel.AddComponent<CanvasGroup>();
        TextMeshProUGUI epilogue = Stage.Ui<TextMeshProUGUI>();
        AudioClip door = Stage.Clip("door"), lullaby = Stage.Clip("lullaby", 2f), first = Stage.Clip("first"), second = Stage.Clip("second");
        Sprite standard = new Sprite(), firstSprite = new Sprite(), secondSprite = new Sprite();
        // A 2-unit trigger box at (0,1,5). Moving the player to (0,0,5) puts the player's collider
        // inside it.
        FinalDoorInteraction ending = Stage.Wire(Stage.Zone<FinalDoorInteraction>(new Vector3(0, 1, 5)), ("doorOpenSound", door), ("vignetteImage", vignette),
            ("dialogueBackgroundImage", background), ("epiloguePanel", panel), ("epilogueText", epilogue), ("epilogueBackgroundImage", epilogueImage),
            ("lullabySound", lullaby), ("standardEpilogueSprite", standard), ("extendedEpiloguePart1Audio", first), ("extendedEpiloguePart1Sprite", firstSprite),
            ("extendedEpiloguePart2Audio", second), ("extendedEpiloguePart2Sprite", secondSprite), ("continueIndicator", more),
            ("continueIndicatorGroup", more.AddComponent<CanvasGroup>()), ("audioLureFinalDoor", lure), ("playerMovement", rig.movement),
            ("heartbeat", heart), ("dialogueSystem", dialogue), ("dialogueMessages", new[] { "Кто там?", "Следователь." }));
        ending.gameObject.SetActive(true);
        Host.Frame();
        Assert.False(panel.activeSelf || current.gameObject.activeSelf);

        rig.player.transform.position = new Vector3(0, 0, 5);
        // Entering starts the ending within 0.1 s: the dialogue flag rises, movement, heartbeat
        // and lure are switched off, and the door sound plays.
        Assert.True(Stage.Until(() => GameState.IsDialogueActive, 0.1f));
        Assert.False(rig.movement.enabled || heart.enabled || lure.activeSelf);
        Assert.True(Stage.WasHeard(door));
        // The messages wait for the vignette. At 2.9 s it is black but no line is shown. By 3.05 s
        // the background is opaque and the first line is up with its indicator.
        Host.Run(2.9f);
        Assert.Equal((1f, false), (vignette.color.a, current.gameObject.activeSelf));
        Host.Run(0.15f);
        Assert.Equal(1f, background.color.a);
        Assert.Equal(("Кто там?", true, 0), (current.text, dots.gameObject.activeSelf, last));
        Host.Run(0.5f);
        // After 0.5 s the current line rests at (0,20), and the indicator has started pulsing away
        // from full alpha.
        Assert.Equal(new Vector2(0, 20), current.rectTransform.anchoredPosition);
        Assert.NotEqual(1f, dots.color.a);
        // Space moves the first line into previous, shows the second line as current, and fires
        // the last-message event once.
        Stage.Press(Keys.spaceKey);
        Assert.Equal(("Следователь.", "Кто там?", 1), (current.text, previous.text, last));
        Host.Run(0.6f);
        Assert.False(previous.gameObject.activeSelf);
        Assert.Equal(new Vector2(0, 20), current.rectTransform.anchoredPosition);
        // Enter on the last line ends the dialogue and hides the current line.
        Stage.Press(Keys.enterKey);
        Assert.False(current.gameObject.activeSelf || dialogue.IsDialogueActive);

        // 2.55 s after the dialogue ends, the background is gone and the epilogue panel is
        // showing.
        Host.Run(2.55f);
        Assert.False(background.gameObject.activeSelf);
        Assert.True(panel.activeSelf);
        // Extended path: part one's text, sprite and audio come first. The indicator appears after
        // about 1 s, space switches to part two within 0.85 s, its audio follows, and a mouse
        // click finishes.
        if (everyOrigami)
        {
            Assert.Equal(("Следователь ушёл. Тишина больше не душила...", firstSprite), (epilogue.text, epilogueImage.sprite));
            Assert.True(Stage.WasHeard(first));
            Host.Run(1.05f);
            Assert.True(more.activeSelf);
            Host.Run(1f);
            Assert.Equal(firstSprite, epilogueImage.sprite);
            Stage.Press(Keys.spaceKey);
            Host.Run(0.85f);
            Assert.Equal(("Солнце пробилось сквозь копоть...", secondSprite), (epilogue.text, epilogueImage.sprite));
            Host.Run(0.85f);
            Assert.True(Stage.WasHeard(second));
            Host.Run(1.05f);
            Assert.True(more.activeSelf);
            Host.Press(Mouse.current.leftButton);
        }
        else
        {
            // Standard path: the lullaby is the last clip heard, at half volume, and the dialogue
            // flag stays up for about 2 s.
            Assert.Equal(("Следователь ушёл...", standard), (epilogue.text, epilogueImage.sprite));
            Assert.Equal((lullaby, 0.5f), Host.Heard[Host.Heard.Count - 1]);
            Host.Run(1.9f);
            Assert.True(GameState.IsDialogueActive);
        }
        Host.Run(0.2f);
        // Either way the flag drops within the next 0.2 s and PlayerPrefs holds the results:
        // completed 1, collected 1 or 2, total 2.
        Assert.False(GameState.IsDialogueActive);
        Assert.Equal((1, everyOrigami ? 2 : 1, 2), (PlayerPrefs.GetInt("GameCompleted"), PlayerPrefs.GetInt("CollectedOrigamiCount"), PlayerPrefs.GetInt("TotalOrigamiCount")));
        Host.Run(2.6f);
        // The active scene name stays empty or null for 2.6 s, and CreditsScene is active by 2.95
        // s.
        Assert.Equal("", SceneManager.GetActiveScene().name ?? "");
        Host.Run(0.35f);
        Assert.Equal("CreditsScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ATimedDialogueGoesOnByItselfAndCanBeEndedAtOnce()
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        DialogueSystem dialogue = Dialogue(out TextMeshProUGUI current, out _, out Image dots);
        // With player input off the lines advance by themselves. previousMessage is set to null to
        // show the system copes without it.
        Host.Set(dialogue, "requirePlayerInput", false);
        Host.Set(dialogue, "previousMessage", null);
        dialogue.gameObject.SetActive(true);
        Host.Frame();
        dialogue.StartDialogue(new[] { "Раз", "Два", "Три" });
        Assert.False(dots.gameObject.activeSelf);
        // The second line is showing by 2.05 s.
        Host.Run(2.05f);
        Assert.Equal("Два", current.text);
        Host.Run(1f);
        // Starting a new dialogue while one is running replaces it. Its own lines follow in order,
        // and the dialogue closes within 2 s after the last one.
        dialogue.StartDialogue(new[] { "Снова", "Ещё" });
        Host.Run(1.5f);
        Assert.Equal("Снова", current.text);
        Host.Run(1f);
        Assert.Equal("Ещё", current.text);
        Host.Run(2f);
        Assert.False(dialogue.IsDialogueActive);

        AudioClip pen = Stage.Clip("pen");
        FinalDoorInteraction ending = Stage.Wire(Stage.Add<FinalDoorInteraction>(), ("penScratchSound", pen));
        ending.gameObject.SetActive(true);
        // Hooking PlayPenScratch to the last-message event lets the test show that a forced end
        // never reaches that event.
        dialogue.OnLastMessageShown.AddListener(ending.PlayPenScratch);
        dialogue.StartDialogue(new[] { "Раз", "Два", "Три" });
        Host.Run(0.2f);
        // Forcing an end 0.2 s in hides the dialogue at once. Nothing advances or plays
        // afterwards, and the text stays on the first line.
        dialogue.ForceEndDialogue();
        Assert.False(dialogue.IsDialogueActive || current.gameObject.activeSelf);
        Host.Run(4.5f);
        Assert.Equal(("Раз", false), (current.text, current.gameObject.activeSelf));
        Assert.Empty(Host.Heard);
        // Called directly, PlayPenScratch plays the pen clip at 0.7 volume.
        ending.PlayPenScratch();
        Assert.Equal((pen, 0.7f), Host.Heard[0]);
    }

    [Fact]
    public void TheCreditsFadeInLineByLineAndOnlyThenCanBeLeft()
    {
        Host.Reset();
        CanvasGroup[] lines = { Stage.Ui<CanvasGroup>(), Stage.Ui<CanvasGroup>() };
        Image black = Stage.Ui<Image>();
        GameObject skip = new GameObject("Skip");
        // The list holds a null slot and an object without a CanvasGroup between the two real
        // lines, and the sequence is expected to pass over both. keepPreviousLines is off.
        CreditsController credits = Stage.Wire(Stage.Add<CreditsController>(), ("fadeImage", black), ("skipIndicator", skip), ("keepPreviousLines", false),
            ("credits", System.Array.ConvertAll(new[] { null, lines[0].gameObject, new GameObject("Без CanvasGroup"), lines[1].gameObject }, g => new CreditsController.CreditLine { lineObject = g })));
        credits.gameObject.SetActive(true);
        // With time scale at zero the credits still move on, so their timing is expected not to
        // depend on scaled time.
        Time.timeScale = 0f;
        Host.Frame();
        Assert.Equal((0f, 0f, 1f, false), (lines[0].alpha, lines[1].alpha, black.color.a, skip.activeSelf));
        // The black cover fades over about 4 s. It is half gone at 2 s and switched off by 4.9 s,
        // when the first line is half faded in.
        Host.Run(2f);
        Assert.InRange(black.color.a, 0.4f, 0.6f);
        Host.Run(2.9f);
        Assert.InRange(lines[0].alpha, 0.3f, 0.7f);
        Assert.Equal(0f, lines[1].alpha);
        Assert.False(black.gameObject.activeSelf);
        // Space before the end does not leave the credits.
        Stage.Press(Keys.spaceKey);
        // 4.6 s later the second line is fully visible. The skip hint appears within the next 0.5
        // s while the first line is still fairly visible, and 0.55 s after that the first line is
        // at zero.
        Host.Run(4.6f);
        Assert.Equal(1f, lines[1].alpha);
        Assert.False(skip.activeSelf);
        Assert.True(Stage.Until(() => skip.activeSelf, 0.5f));
        Assert.InRange(lines[0].alpha, 0.5f, 1f);
        Assert.Equal("", SceneManager.GetActiveScene().name ?? "");
        Host.Run(0.55f);
        Assert.Equal(0f, lines[0].alpha);
        // Escape, once the hint is up, loads the main menu.
        Stage.Press(Keys.escapeKey);
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ScreenTouchesFadePulseSoundAndSetTheResolution()
    {
        Host.Reset();
        // Time and audio are both paused, yet the fade, the pulse and the UI sounds are all
        // expected to work.
        Time.timeScale = 0f;
        AudioListener.pause = true;
        UIFade fade = Stage.Add<UIFade>();
        // The CanvasGroup already exists right after AddComponent, before the object is activated.
        CanvasGroup group = fade.GetComponent<CanvasGroup>();
        TextMeshProUGUI title = Stage.Add<TextMeshProUGUI>("Title");
        title.color = new Color(1, 1, 1, 0.5f);
        title.gameObject.AddComponent<TitlePulse>();
        AudioClip hover = Stage.Clip("hover"), click = Stage.Clip("click");
        UISoundManager sounds = Stage.Add<UISoundManager>();
        sounds.hoverSound = hover;
        sounds.clickSound = click;
        // Activating ForceResolution sets 1920 by 1080 in a full-screen window straight away.
        Stage.Add<ForceResolution>().gameObject.SetActive(true);
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        foreach (GameObject go in new[] { fade.gameObject, title.gameObject, sounds.gameObject }) go.SetActive(true);

        Assert.Equal(0f, group.alpha);
        // Alpha between 0.3 and 0.5 at 0.05 s and 1 by 0.15 s, so the fade-in lasts roughly 0.1 to
        // 0.15 s.
        Host.Run(0.05f);
        Assert.InRange(group.alpha, 0.3f, 0.5f);
        Host.Run(0.1f);
        Assert.Equal(1f, group.alpha);
        // Switching the object off and on restarts the fade from near zero.
        fade.gameObject.SetActive(false);
        fade.gameObject.SetActive(true);
        Assert.InRange(group.alpha, 0f, 0.14f);

        // Between samples taken 0.5 s apart, the title's scale and alpha are still changing, while
        // staying near 1 and 0.5.
        Host.Run(1f);
        Vector3 scale = title.transform.localScale;
        float alpha = title.color.a;
        Host.Run(0.5f);
        Assert.NotEqual(scale, title.transform.localScale);
        Assert.NotEqual(alpha, title.color.a);
        Assert.InRange(title.transform.localScale.x, 0.95f, 1.05f);
        Assert.InRange(title.color.a, 0.4f, 0.6f);

        // Hover plays at 0.05 and click at 0.3, in the order called, even with the listener
        // paused.
        sounds.PlayHover();
        sounds.PlayClick();
        Assert.Equal(new[] { (hover, 0.05f), (click, 0.3f) }, Host.Heard.ToArray());
    }
}
