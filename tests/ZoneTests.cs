/*
 * Tests the trigger zones and subtitle system that levels are built from: queued and styled
 * subtitles, one-time and repeating subtitle zones, audio and look-at zones, creaks, object
 * switches, height-gated lures, a flickering light, memory flashbacks, the door panic and the room
 * ghost. Each test resets the world, starts a Rig player on a floor, builds zones inactive with
 * Stage.Zone, wires their fields by name and activates them. The player is then moved by setting
 * its position or holding keys, time is advanced, and the test checks text, sounds heard, object
 * states and GameState flags. SubtitleManager is reached through static calls, so tests that show
 * lines set it up first with Stage.Subtitles.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class ZoneTests
{
    static Keyboard Keys => Keyboard.current;

    [Fact]
    public void SubtitlesQueueFadeAndClear()
    {
        Host.Reset();
        TextMeshProUGUI text = Stage.Subtitles();
        // With the default style a new manager places the text at (0,-300) at font size 36.
        Assert.Equal(new Vector2(0, -300), text.rectTransform.anchoredPosition);
        Assert.Equal(36f, text.fontSize);

        // The first call shows its line at once, with text set and alpha 0. The second call waits
        // in the queue.
        SubtitleManager.ShowSubtitle("Первая", 2f);
        SubtitleManager.ShowSubtitle("Вторая", 1f);
        Assert.True(SubtitleManager.IsPlaying);
        Assert.Equal(1, SubtitleManager.QueueCount);
        Assert.Equal("Первая", text.text);
        Assert.Equal(0f, text.color.a);
        // The fade-in takes about 0.3 s: alpha near half at 0.15 s and full by 0.35 s.
        Host.Run(0.15f);
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        Host.Run(0.2f);
        Assert.Equal(1f, text.color.a);
        // At 1.9 s the first line is fading out, and by 2.1 s the second line has replaced it, so
        // the fade-out happens within a line's 2 s.
        Host.Run(1.55f);
        Assert.Equal("Первая", text.text);
        Assert.InRange(text.color.a, 0.1f, 0.9f);
        Host.Run(0.2f);
        Assert.Equal("Вторая", text.text);
        Assert.Equal(0, SubtitleManager.QueueCount);
        // The 1-second second line clears by 1.1 s, and nothing is left playing.
        Host.Run(1.1f);
        Assert.Equal("", text.text);
        Assert.False(SubtitleManager.IsPlaying);

        SubtitleManager.ShowSubtitle("Эта", 1f);
        SubtitleManager.ShowSubtitle("Не эта", 1f);
        // After ClearQueue the queue is empty. Past both durations, the dropped line has never
        // appeared.
        SubtitleManager.ClearQueue();
        Assert.Equal(0, SubtitleManager.QueueCount);
        Host.Run(1.1f);
        Assert.Equal("", text.text);
        Host.Run(1f);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void AStyleSetsTheLookTheEchoAndTheShake()
    {
        Host.Reset();
        TextMeshProUGUI echo = new GameObject("Echo").AddComponent<TextMeshProUGUI>();
        // An echo text is passed so the style's echo settings can be checked.
        TextMeshProUGUI text = Stage.Subtitles(null, echo);
        SubtitleStyle style = ScriptableObject.CreateInstance<SubtitleStyle>();
        style.textColor = new Color(1, 0, 0);
        style.fontSize = 50f;
        style.fontStyle = FontStyles.Bold | FontStyles.Italic;
        style.anchoredPosition = new Vector2(10, 20);
        // With fade off, the colour is applied at full alpha immediately.
        style.enableFade = false;
        style.enableEcho = true;
        style.echoDelay = 0.1f;
        style.echoAlpha = 0.4f;
        style.enableShake = true;

        SubtitleManager.ShowSubtitle("Эхо", 2f, style);
        Assert.Equal((1f, 0f, 1f), (text.color.r, text.color.g, text.color.a));
        Assert.Equal((50f, FontStyles.Bold | FontStyles.Italic), (text.fontSize, text.fontStyle));
        Assert.Equal("Эхо", echo.text);
        // The echo sits 10 units right of and 10 units below the main text: at (20,10) when the
        // text is at (10,20).
        Assert.Equal(new Vector2(10, -10), echo.rectTransform.anchoredPosition - text.rectTransform.anchoredPosition);
        Assert.Equal(0.4f, echo.color.a);
        // The shake moves the text at most 2.5 units from its place, and the echo follows it at
        // the same offset.
        Host.Run(0.5f);
        Vector2 shaken = text.rectTransform.anchoredPosition;
        Assert.NotEqual(new Vector2(10, 20), shaken);
        Assert.InRange((shaken - new Vector2(10, 20)).magnitude, 0f, 2.5f);
        Assert.Equal(new Vector2(10, -10), echo.rectTransform.anchoredPosition - text.rectTransform.anchoredPosition);
        // After the 2-second line the text is back at the style's position and the echo text is
        // empty.
        Host.Run(1.6f);
        Assert.Equal(new Vector2(10, 20), text.rectTransform.anchoredPosition);
        Assert.Equal(new Vector2(20, 10), echo.rectTransform.anchoredPosition);
        Assert.Equal("", echo.text);

        // A null style falls back to the default: the text returns to (0,-300) and the echo object
        // is hidden.
        SubtitleManager.ShowSubtitle("Обычная", 1f, null);
        Assert.Equal(new Vector2(0, -300), text.rectTransform.anchoredPosition);
        Assert.False(echo.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutADefaultStyleTheManagerMakesOne()
    {
        Host.Reset();
        SubtitleManager subtitles = Stage.Add<SubtitleManager>();
        subtitles.subtitleText = Stage.Ui<TextMeshProUGUI>();
        // No defaultStyle is assigned, so activation is expected to create one.
        subtitles.gameObject.SetActive(true);
        Assert.NotNull(subtitles.defaultStyle);
        Assert.Equal(new Vector2(0, -300), subtitles.subtitleText.rectTransform.anchoredPosition);
    }

    /// <summary>
    /// Sets a zone's parallel arrays of lines and per-line durations. One test passes arrays of
    /// unequal length to see the error.
    /// </summary>
    static T Lines<T>(T trigger, string[] lines, float[] durations) where T : Component
    {
        Host.Set(trigger, "subtitleLines", lines);
        Host.Set(trigger, "lineDurations", durations);
        return trigger;
    }

    [Fact]
    public void ASubtitleZonePlaysOnceAfterThePlayerStops()
    {
        Host.Reset();
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig().Start();
        // A 4-unit box centred at (0,1,5), so it spans z from 3 to 7.
        Lines(Stage.Zone<OneTimeSubtitleTrigger>(new Vector3(0, 1, 5), 4f), new[] { "Раз", "Два" }, new[] { 1f, 1f }).gameObject.SetActive(true);

        // Walking forward for 2.2 s carries the player through and past the box without ever
        // standing in it, so nothing plays.
        rig.Walk(Keys.wKey, 2.2f);
        Host.Run(1f);
        Assert.Equal("", text.text);
        rig.player.transform.position = Vector3.zero;
        // Now the player walks 0.9 s from the origin into the box, past z 3, and stops. The lines
        // still wait 0.25 s after the stop but are showing by 0.75 s.
        Host.Hold(Keys.wKey, true);
        Host.Run(0.9f);
        Assert.True(rig.player.transform.position.z > 3f);
        Host.Hold(Keys.wKey, false);
        Assert.Equal("", text.text);
        Host.Run(0.25f);
        Assert.Equal("", text.text);
        Host.Run(0.5f);
        Assert.Equal("Раз", text.text);
        Host.Run(1f);
        Assert.Equal("Два", text.text);
        Host.Run(1.5f);

        // Leaving and coming back after both lines shows nothing, because the zone is one-time.
        rig.player.transform.position = new Vector3(0, 0, -5);
        Host.Run(0.5f);
        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(1f);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void ASubtitleZoneWithUnevenLinesLogsAnErrorAndOneThatIsNotOneTimePlaysAgain()
    {
        Host.Reset();
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig().Start();
        Lines(Stage.Zone<OneTimeSubtitleTrigger>(new Vector3(0, 1, 5)), new[] { "Раз", "Два" }, new[] { 1f }).gameObject.SetActive(true);
        // With oneTime off, this zone replays each time the player returns.
        OneTimeSubtitleTrigger again = Lines(Stage.Zone<OneTimeSubtitleTrigger>(new Vector3(0, 1, -5)), new[] { "Снова" }, new[] { 1f });
        Host.Set(again, "oneTime", false);
        again.gameObject.SetActive(true);

        rig.player.transform.position = new Vector3(0, 0, 5);
        // Entering a zone whose arrays differ in length logs the error and shows nothing.
        Assert.Contains("длины массивов не совпадают", Stage.Log(() => Host.Run(1f)));
        Assert.Equal("", text.text);

        // Twice in a row: entering shows the line within 0.3 s, and staying away for 1.5 s lets it
        // end before the next entry.
        for (int i = 0; i < 2; i++)
        {
            rig.player.transform.position = new Vector3(0, 0, -5);
            Host.Run(0.3f);
            Assert.Equal("Снова", text.text);
            rig.player.transform.position = Vector3.zero;
            Host.Run(1.5f);
            Assert.Equal("", text.text);
        }
    }

    [Fact]
    public void ASubtitleZoneWithAudioPlaysItsClipAfterTheDelay()
    {
        Host.Reset();
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig().Start();
        AudioClip voice = Stage.Clip("voice");
        SubtitleWithAudioTrigger trigger = Lines(Stage.Zone<SubtitleWithAudioTrigger>(new Vector3(0, 1, 5)), new[] { "Голос" }, new[] { 2f });
        Stage.Wire(trigger, ("audioClip", voice), ("audioDelay", 0.5f), ("audioSourcePoint", Stage.Make("Speaker").transform));
        trigger.gameObject.SetActive(true);

        // Walking through for 1.6 s shows nothing; the line waits for the player to stand inside.
        rig.Walk(Keys.wKey, 1.6f);
        Host.Run(1f);
        Assert.Equal("", text.text);
        rig.player.transform.position = new Vector3(0, 0, 5);
        // Standing in the box shows the line within 0.3 s, but the clip waits for audioDelay. By
        // 0.8 s it is the first sound heard, at 0.7 volume.
        Host.Run(0.3f);
        Assert.Equal("Голос", text.text);
        Assert.False(Stage.WasHeard(voice));
        Host.Run(0.5f);
        Assert.Equal((voice, 0.7f), Host.Heard[0]);
        Host.Run(2f);
        // A second entry after leaving shows no line, and the clip count stays at one.
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.3f);
        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(1f);
        Assert.Equal(1, Stage.TimesHeard(voice));
        Assert.Equal("", text.text);
    }

    [Fact]
    public void ALookAtZonePlaysOnceWhenTheCameraIsNearAndFacesIt()
    {
        Host.Reset();
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig().Start();
        SubtitleStyle style = ScriptableObject.CreateInstance<SubtitleStyle>();
        style.fontSize = 60f;
        LookAtSubtitleTrigger trigger = Lines(Stage.Add<LookAtSubtitleTrigger>("Photo"), new[] { "Фото" }, new[] { 1f });
        Host.Set(trigger, "customStyle", style);
        trigger.transform.position = new Vector3(2, 1.6f, 2);
        trigger.gameObject.SetActive(true);

        // At the origin facing +z, the photo is about 2.83 away but 45 degrees off the view, so
        // nothing shows.
        Host.Run(0.5f);
        Assert.Equal("", text.text);
        // From (-3,0,-3) turned to 45 degrees the photo is straight ahead but about 7.07 away, so
        // nothing shows.
        rig.player.transform.position = new Vector3(-3, 0, -3);
        rig.player.transform.rotation = Quaternion.Euler(0, 45, 0);
        Host.Run(0.5f);
        Assert.Equal("", text.text);
        // Back at the origin and still turned, the photo is near and ahead, and the line shows
        // within one frame in the custom style's size 60.
        rig.player.transform.position = new Vector3(0, 0, 0);
        Host.Frame();
        Assert.Equal("Фото", text.text);
        Assert.Equal(60f, text.fontSize);
        Host.Run(2f);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void StairsCreakOnEveryEntryAndARoomOnlyOnTheFirst()
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        AudioClip stair = Stage.Clip("stair"), room = Stage.Clip("room");
        Host.Set(Stage.Zone<StairCreak>(new Vector3(0, 1, 5)), "creakSounds", new[] { stair }).gameObject.SetActive(true);
        RoomEntryTrigger entry = Stage.Zone<RoomEntryTrigger>(new Vector3(0, 1, -5));
        GameObject toy = Stage.Make("Toy");
        toy.SetActive(true);
        Host.Set(entry, "creakSounds", new[] { room });
        Host.Set(entry, "objectsToDeactivate", new[] { toy });
        entry.gameObject.SetActive(true);

        // Two rounds of stair then room: the stair clip plays on each entry, while the room clip
        // and the toy's deactivation happen only on the first.
        for (int i = 0; i < 2; i++)
        {
            rig.player.transform.position = new Vector3(0, 0, 5);
            Host.Run(0.5f);
            rig.player.transform.position = new Vector3(0, 0, -5);
            Host.Run(0.5f);
            Assert.False(toy.activeSelf);
            rig.player.transform.position = Vector3.zero;
            Host.Run(0.5f);
        }
        Assert.Equal(2, Stage.TimesHeard(stair));
        Assert.Equal(1, Stage.TimesHeard(room));
        // The room creak plays at 0.6 volume.
        Assert.Equal(0.6f, Host.Heard.Find(s => s.clip == room).volume);
    }

    /// <summary>
    /// Three cases: switch on entry and one-time, switch on exit and one-time, switch on entry and
    /// repeating.
    /// </summary>
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void ATriggerSwitchesItsObjectsOnEntryOrExit(bool onEnter, bool oneTime)
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        TriggerObjectController trigger = Stage.Zone<TriggerObjectController>(new Vector3(0, 1, 5));
        GameObject on = Stage.Make("On"), off = Stage.Make("Off");
        off.SetActive(true);
        Stage.Wire(trigger, ("objectsToActivate", new[] { on }), ("objectsToDeactivate", new[] { off }), ("activateOnTriggerEnter", onEnter),
            ("oneTime", oneTime));
        trigger.gameObject.SetActive(true);

        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(0.1f);
        // With activateOnTriggerEnter off, nothing changes on entry and the switch waits until the
        // player leaves.
        Assert.Equal(onEnter, on.activeSelf);
        Assert.Equal(!onEnter, off.activeSelf);
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.1f);
        // In every case a full pass in and out leaves on active and off inactive.
        Assert.True(on.activeSelf && !off.activeSelf);

        // The objects are reset and the player passes again. A one-time trigger leaves them as
        // reset, and a repeating one switches them again.
        on.SetActive(false);
        off.SetActive(true);
        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(0.1f);
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.Equal(!oneTime, on.activeSelf);
        Assert.Equal(oneTime, off.activeSelf);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheLureSoundsOnlyWhileThePlayerIsAtItsHeight(bool invert)
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        GameObject lure = Stage.Make("Lure");
        AudioSource source = lure.AddComponent<AudioSource>();
        AudioByHeight height = lure.AddComponent<AudioByHeight>();
        // Sound is allowed for player heights from 2 to 5, or outside that band when invert is
        // set.
        height.minPlayerY = 2f;
        height.maxPlayerY = 5f;
        height.invert = invert;
        AudioLurePulse pulse = lure.AddComponent<AudioLurePulse>();
        pulse.pingSound = Stage.Clip("ping", 0.2f);
        pulse.interval = 1f;
        lure.SetActive(true);

        // The player stands at y 0. With invert the source is on and three pings 1 s apart are
        // heard in 3.05 s. Without invert the lure is silent.
        Host.Run(3.05f);
        Assert.Equal(invert, source.enabled);
        Assert.Equal(invert ? 3 : 0, Host.Heard.Count);
        // At y 3, inside the band, the source state flips. Either way three pings are heard in
        // total, the first at 0.6 volume.
        rig.player.transform.position = new Vector3(0, 3, 0);
        Host.Run(3.05f);
        Assert.Equal(!invert, source.enabled);
        Assert.Equal(3, Host.Heard.Count);
        Assert.Equal(0.6f, Host.Heard[0].volume);
    }

    [Fact]
    public void AFlickeringLightStaysInItsRangeAndSettlesWhenTurnedOff()
    {
        Host.Reset();
        GameObject lamp = Stage.Make("Lamp");
        Light light = lamp.AddComponent<Light>();
        light.intensity = 2f;
        FlickerLight flicker = lamp.AddComponent<FlickerLight>();
        lamp.SetActive(true);

        // Over 600 frames the intensity, set to 2 beforehand, is expected to move within about 0.6
        // to 1.6 and spread by at least 0.1. low and high start where the first sample replaces
        // them.
        float low = 2f, high = 0f;
        for (int i = 0; i < 600; i++)
        {
            Host.Frame();
            low = System.Math.Min(low, light.intensity);
            high = System.Math.Max(high, light.intensity);
        }
        Assert.InRange(low, 0.6f, 1.4f);
        Assert.InRange(high, low + 0.1f, 1.6f);
        // Turning the flicker off brings the light back to its starting 2 within 1 s.
        flicker.SetFlickerEnabled(false);
        Host.Run(1f);
        Assert.Equal(2f, light.intensity);
    }

    [Fact]
    public void AMemoryPlaysOnceWhenThePlayerStandsInIt()
    {
        Host.Reset();
        GameState.IsInMemory = false;
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig().Start();
        MemoryFlashback memory = Lines(Stage.Zone<MemoryFlashback>(new Vector3(0, 1, 5), 4f), new[] { "Мама?", "Тише..." }, new[] { 1f, 1f });
        AudioClip sound = Stage.Clip("memory", 3f);
        Light child = Stage.Make("Child").AddComponent<Light>();
        child.enabled = false;
        child.intensity = 0f;
        GameObject before = Stage.Make("Before"), first = Stage.Make("First"), second = Stage.Make("Second"), after = Stage.Make("After");
        before.SetActive(true);
        after.SetActive(true);
        // Timeline under test: child light after 0.5 s for a 1-second flash, the first object at 1
        // s, the second 0.5 s after that, and the end objects switched off when the memory ends.
        Stage.Wire(memory, ("memorySound", sound), ("childLight", child), ("childLightDelay", 0.5f), ("flashDuration", 1f),
            ("objectsToDeactivate", new[] { before }), ("objectsToActivate", new[] { first, second }), ("activationDelays", new[] { 1f, 0.5f }),
            ("objectsToDeactivateOnEnd", new[] { after }));
        int ended = 0;
        memory.OnMemoryEnd.AddListener(() => ended++);
        memory.gameObject.SetActive(true);

        // Walking for 2 s carries the player past z 8 through the 3-to-7 box without stopping, so
        // no memory starts.
        rig.Walk(Keys.wKey, 2f);
        Assert.True(rig.player.transform.position.z > 8f);
        Assert.False(GameState.IsInMemory);
        rig.player.transform.position = new Vector3(0, 0, 5);
        // Standing inside starts the memory within 1 s: before is hidden, the memory clip is the
        // latest sound at 0.7 volume, and the first line shows.
        Assert.True(Stage.Until(() => GameState.IsInMemory, 1f));
        Assert.False(before.activeSelf);
        Assert.Equal((sound, 0.7f), Host.Heard[Host.Heard.Count - 1]);
        Assert.Equal("Мама?", text.text);
        // The child light comes on by 0.55 s at intensity 2 and is off again by 1.55 s.
        Host.Run(0.55f);
        Assert.True(child.enabled);
        Assert.Equal(2f, child.intensity);
        Assert.False(first.activeSelf);
        Host.Run(0.5f);
        Assert.True(first.activeSelf && !second.activeSelf);
        Assert.Equal("Тише...", text.text);
        Host.Run(0.5f);
        Assert.True(second.activeSelf);
        Assert.False(child.enabled);
        // The end follows the 3-second clip. At 2.95 s the end objects are still on and the event
        // has not fired. By 3.05 s both have happened, once.
        Host.Run(1.4f);
        Assert.True(after.activeSelf);
        Assert.Equal(0, ended);
        Host.Run(0.1f);
        Assert.False(after.activeSelf);
        Assert.Equal(1, ended);
        // IsInMemory stays up for about 1.5 s more, dropping between 4.45 s and 4.6 s.
        Host.Run(1.4f);
        Assert.True(GameState.IsInMemory);
        Host.Run(0.15f);
        Assert.False(GameState.IsInMemory);

        // Coming back after it ended starts nothing, and the clip stays at one play.
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.5f);
        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(1f);
        Assert.False(GameState.IsInMemory);
        Assert.Equal(1, Stage.TimesHeard(sound));

        // A memory with nothing wired still starts and ends within 0.6 s and fires its end event.
        MemoryFlashback silent = Stage.Zone<MemoryFlashback>(new Vector3(0, 1, -5));
        silent.OnMemoryEnd.AddListener(() => ended++);
        silent.gameObject.SetActive(true);
        rig.player.transform.position = new Vector3(0, 0, -5);
        Assert.True(Stage.Until(() => GameState.IsInMemory, 0.1f));
        Assert.True(Stage.Until(() => !GameState.IsInMemory, 0.6f));
        Assert.Equal(2, ended);
    }

    [Fact]
    public void StandingAtTheDoorBringsPanicAndSwingsItOpen()
    {
        Host.Reset();
        GameState.IsPanicking = false;
        TextMeshProUGUI text = Stage.Subtitles();
        Rig rig = new Rig();
        AudioClip beat = Stage.Clip("beat", 0.2f), creak = Stage.Clip("creak");
        // The heartbeat and shake are added before rig.Start so they wake together with the
        // player.
        HeartbeatController heart = Stage.Wire(Stage.Heart(rig.player, beat), ("darkThreshold", -1f));
        CameraShake shake = rig.camera.AddComponent<CameraShake>();
        rig.Start();
        Image vignette = Stage.Ui<Image>();
        GameObject door = Stage.Make("Door");
        BoxCollider doorBox = door.AddComponent<BoxCollider>();
        door.transform.localEulerAngles = new Vector3(0, 90, 0);
        door.SetActive(true);
        // A 4-unit box at (0,1,5).
        DoorPanicTrigger panic = Stage.Zone<DoorPanicTrigger>(new Vector3(0, 1, 5), 4f);
        Stage.Wire(panic, ("heartbeat", heart), ("cameraShake", shake), ("waitTime", 1f), ("doorObject", door), ("doorCreakSound", creak),
            ("playerMovement", rig.movement), ("vignetteImage", vignette));
        panic.gameObject.SetActive(true);

        rig.player.transform.position = new Vector3(0, 0, 5);
        Assert.True(Stage.Until(() => GameState.IsPanicking, 0.5f));
        // Sideways walks of 0.3, 0.6 and 0.3 s end where they began and keep the player inside.
        // For those 1.2 s, longer than waitTime, the sequence does not go on while the player
        // moves.
        rig.Walk(Keys.dKey, 0.3f);
        rig.Walk(Keys.aKey, 0.6f);
        rig.Walk(Keys.dKey, 0.3f);
        Assert.Equal("", text.text);
        // Leaving drops the panic within 0.1 s, and no subtitle or sound follows.
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.False(GameState.IsPanicking);
        Host.Run(1.5f);
        Assert.Equal("", text.text);
        Assert.Empty(Host.Heard);

        // Standing still this time, the subtitle appears within 1.1 s, with the vignette at 0.8,
        // the heartbeat playing and movement still allowed.
        rig.player.transform.position = new Vector3(0, 0, 5);
        Assert.True(Stage.Until(() => GameState.IsPanicking, 0.5f));
        Assert.True(Stage.Until(() => text.text != "", 1.1f));
        Assert.Equal("Мне тяжело дышать. Я теряю рассудок?", text.text);
        Assert.Equal(0.8f, vignette.color.a);
        Assert.True(Stage.WasHeard(beat));
        Host.Frame();
        Assert.NotEqual(new Vector3(0, 1.6f, 0), rig.camera.transform.localPosition);
        Assert.True(rig.movement.enabled);
        // The vignette clears over about 3 s. At 3.1 s movement stops, the door's collider is
        // switched off and the creak plays.
        Host.Run(2.5f);
        Assert.InRange(vignette.color.a, 0.2f, 0.6f);
        Host.Run(0.6f);
        Assert.Equal(0f, vignette.color.a);
        Assert.False(rig.movement.enabled || doorBox.enabled);
        Assert.True(Stage.WasHeard(creak));
        // The door, which started at 90 degrees, stands at 110 after 1.5 s. About 1 s later
        // movement returns and the panic ends.
        Host.Run(1.5f);
        Assert.Equal(110f, door.transform.localEulerAngles.y, 2);
        Assert.False(rig.movement.enabled);
        Assert.True(GameState.IsPanicking);
        Host.Run(1f);
        Assert.True(rig.movement.enabled);
        Assert.False(GameState.IsPanicking);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AGhostAppearsOnEntryAndVanishesWhenSeenOrApproached(bool look)
    {
        Host.Reset();
        Rig rig = new Rig();
        CameraShake shake = rig.camera.AddComponent<CameraShake>();
        rig.Start();
        // Prefabs sit under an inactive root, so only the clone spawned on entry is found by tag,
        // and only the spawned puff is found by type.
        GameObject ghost = Stage.Prefab("Ghost");
        ghost.tag = "Ghost";
        ParticleSystem effect = Stage.Prefab("Effect").AddComponent<ParticleSystem>();
        // The effect lasts 1 s, so the spawned puff is gone by 1.05 s.
        Host.Set(effect, "duration", 1f);
        Transform spawn = Stage.Make("Spawn").transform;
        // The spawn point is 4.5 units to the right of the player standing at (0,0,5).
        spawn.position = new Vector3(4.5f, 0, 5);
        AudioClip appear = Stage.Clip("appear"), vanish = Stage.Clip("vanish");
        RoomGhostTrigger trigger = Stage.Zone<RoomGhostTrigger>(new Vector3(0, 1, 5));
        Stage.Wire(trigger, ("ghostPrefab", ghost), ("spawnPoint", spawn), ("disappearEffect", effect), ("spawnSound", appear),
            ("disappearSound", vanish), ("cameraShake", shake));
        trigger.gameObject.SetActive(true);

        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(0.1f);
        GameObject clone = GameObject.FindGameObjectWithTag("Ghost");
        Assert.Equal(spawn.position, clone.transform.position);
        Assert.True(Stage.WasHeard(appear));
        Assert.NotEqual(new Vector3(0, 1.6f, 0), rig.camera.transform.localPosition);
        // After 1 s facing +z, with the ghost 4.5 away and 90 degrees off the view, the ghost is
        // still there.
        Host.Run(1f);
        Assert.True(clone != null);

        // Either turning to 80 degrees to face the ghost or stepping to 2 units from it removes it
        // within one frame, with the vanish sound and a puff at the spawn point.
        if (look) rig.player.transform.rotation = Quaternion.Euler(0, 80, 0);
        else rig.player.transform.position = new Vector3(2.5f, 0, 5);
        Host.Frame();
        Assert.True(clone == null);
        Assert.True(Stage.WasHeard(vanish));
        ParticleSystem puff = Object.FindFirstObjectByType<ParticleSystem>();
        Assert.Equal(spawn.position, puff.transform.position);
        Host.Run(1.05f);
        Assert.True(puff == null);

        // Coming back spawns no second ghost, and the appear sound stays at one play.
        rig.player.transform.position = Vector3.zero;
        Host.Run(0.2f);
        rig.player.transform.position = new Vector3(0, 0, 5);
        Host.Run(0.2f);
        Assert.Null(GameObject.FindGameObjectWithTag("Ghost"));
        Assert.Equal(1, Stage.TimesHeard(appear));
    }
}
