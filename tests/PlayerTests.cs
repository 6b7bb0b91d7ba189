/*
 * Checks the first-person rig: walking, footsteps and step climbing, the mouse look and its
 * sensitivity slider, the footstep light, the heartbeat, the punishment for standing still, and
 * camera shake. Tests advance the game with Host.Run and Host.Frame and check sounds in
 * Host.Heard, so each one starts from Host.Reset. The light and the heartbeat are linked. In an
 * unlit rig the heartbeat interval keeps shortening down to its minimum, and walking, which lights
 * the footstep light, puts it back to 2 s. StandingPunishment builds on this: it sends a player
 * who stands in the dark with a racing heart back to the start point.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    static Keyboard Keys => Keyboard.current;

    [Fact]
    public void WalkingMovesAlongTheBodyAndSoundsFootsteps()
    {
        Host.Reset();
        Rig rig = new Rig();
        // A 0.3 s step clip; 2 or 3 steps are heard during a one-second walk.
        rig.movement.footstepClips = new[] { Stage.Clip("step", 0.3f) };
        // Facing 90 degrees about y, forward is +x, so W moves along +x and D along -z.
        rig.player.transform.rotation = Quaternion.Euler(0, 90, 0);
        rig.Start();

        // Standing still makes no footsteps.
        Host.Run(1f);
        Assert.Empty(Host.Heard);

        // One second of W covers 4 to 5 units with no sideways drift.
        rig.Walk(Keys.wKey, 1f);
        Vector3 p = rig.player.transform.position;
        Assert.InRange(p.x, 4f, 5f);
        Assert.InRange(p.z, -0.01f, 0.01f);
        Assert.InRange(Host.Heard.Count, 2, 3);
        // Footsteps stop once the walk ends: the count after one idle second does not grow over
        // the next.
        Host.Run(1f);
        int steps = Host.Heard.Count;
        Host.Run(1f);
        Assert.Equal(steps, Host.Heard.Count);

        Vector3 before = rig.player.transform.position;
        // Each walk is followed by an idle second, so the rig has settled before the check. S
        // moves back about 5 units, D about 5 toward -z, and A returns z to where it was.
        rig.Walk(Keys.sKey, 1f);
        Host.Run(1f);
        Assert.InRange(rig.player.transform.position.x, before.x - 5.1f, before.x - 4.9f);
        rig.Walk(Keys.dKey, 1f);
        Host.Run(1f);
        Assert.InRange(rig.player.transform.position.z, before.z - 5.1f, before.z - 4.9f);
        rig.Walk(Keys.aKey, 1f);
        Host.Run(1f);
        Assert.InRange(rig.player.transform.position.z, before.z - 0.1f, before.z + 0.1f);

        before = rig.player.transform.position;
        // W with D held moves about 5 units in all, not about 7, so diagonal input is held to the
        // same speed as straight input.
        Host.Hold(Keys.dKey, true);
        rig.Walk(Keys.wKey, 1f);
        Host.Hold(Keys.dKey, false);
        Host.Run(1f);
        Assert.InRange(Vector3.Distance(before, rig.player.transform.position), 4.9f, 5.1f);

        // Three units up, the rig is off the ground: it uses the air drag as its linear damping
        // and makes no footsteps.
        rig.player.transform.position += Vector3.up * 3f;
        Host.Heard.Clear();
        rig.Walk(Keys.wKey, 1f);
        Assert.Equal(rig.movement.airDrag, rig.body.linearDamping);
        Assert.Empty(Host.Heard);
    }

    [Theory]
    [InlineData(0.25f, true)]
    [InlineData(0.5f, false)]
    public void LowStepsAreClimbedAndHighOnesAreNot(float height, bool climbed)
    {
        Host.Reset();
        Rig rig = new Rig().Start();
        GameObject step = Stage.Make("Step");
        // A step 4 units wide whose near face is at z 0.7, ahead of the rig. A height of 0.25 is
        // climbed and 0.5 is not, and the rig never ends above the step's top.
        step.AddComponent<BoxCollider>().size = new Vector3(4, height, 1);
        step.transform.position = new Vector3(0, height / 2, 1.2f);
        step.SetActive(true);

        rig.Walk(Keys.wKey, 1f);
        Assert.Equal(climbed, rig.player.transform.position.y > 0.1f);
        Assert.True(rig.player.transform.position.y <= height);
    }

    [Fact]
    public void TheMouseTurnsTheBodyAndPitchesTheCameraWithinItsLimits()
    {
        Host.Reset();
        // A saved value of 2 is used instead of the look's default.
        PlayerPrefs.SetFloat("MouseSensitivity", 2f);
        Rig rig = new Rig();
        MouseLookNew look = rig.player.AddComponent<MouseLookNew>();
        look.playerBody = rig.player.transform;
        look.minPitch = -80f;
        look.maxPitch = 60f;
        // The camera starts pitched at -10 degrees.
        rig.camera.transform.localRotation = Quaternion.Euler(-10, 0, 0);
        rig.Start();
        Assert.Equal(2f, look.MouseSensitivity);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // Sensitivity 2 scales the mouse delta. An x of 10 turns the body 20 degrees, and a y of 4
        // raises the pitch by 8, from -10 to -18, which reads as 342. The next frame has no delta,
        // so the yaw stays at 20.
        Host.MouseMove(new Vector2(10, 4));
        Host.Frame();
        Assert.Equal(20f, rig.player.transform.eulerAngles.y, 3);
        Assert.Equal(342f, rig.camera.transform.localEulerAngles.x, 3);
        Host.Frame();
        Assert.Equal(20f, rig.player.transform.eulerAngles.y, 3);

        // A y of 100 would push the pitch from -18 to -218, so it stops at minPitch -80, which
        // reads as 280. A y of -500 would then reach 920 and stops at maxPitch 60.
        Host.MouseMove(new Vector2(0, 100));
        Host.Frame();
        Assert.Equal(280f, rig.camera.transform.localEulerAngles.x, 3);
        Host.MouseMove(new Vector2(0, -500));
        Host.Frame();
        Assert.Equal(60f, rig.camera.transform.localEulerAngles.x, 3);
    }

    [Fact]
    public void WithNothingSavedTheLookUsesItsDefault()
    {
        Host.Reset();
        Rig rig = new Rig();
        MouseLookNew look = rig.player.AddComponent<MouseLookNew>();
        // With no saved value, the look falls back to defaultSensitivity.
        look.defaultSensitivity = 3f;
        rig.Start();
        Assert.Equal(3f, look.MouseSensitivity);
    }

    [Fact]
    public void TheSliderLoadsClampsShowsAndSavesTheSensitivity()
    {
        Host.Reset();
        // The saved 7 is above the slider's top of 5, so loading clamps it to 5. That 5 then
        // reaches the label, the look and PlayerPrefs.
        PlayerPrefs.SetFloat("MouseSensitivity", 7f);
        Rig rig = new Rig();
        MouseLookNew look = rig.player.AddComponent<MouseLookNew>();
        SensitivitySlider sensitivity = Stage.Add<SensitivitySlider>("Sensitivity");
        Slider slider = sensitivity.gameObject.AddComponent<Slider>();
        TextMeshProUGUI label = Stage.Ui<TextMeshProUGUI>();
        Host.Set(sensitivity, "mouseLook", look);
        Host.Set(sensitivity, "valueLabel", label);
        rig.Start();
        sensitivity.gameObject.SetActive(true);
        Host.Frame();

        Assert.Equal(5f, slider.value);
        Assert.Equal("5.00", label.text);
        Assert.Equal(5f, look.MouseSensitivity);
        Assert.Equal(5f, PlayerPrefs.GetFloat("MouseSensitivity"));

        // Moving the slider updates the two-decimal label, the look and the saved value in one
        // step.
        slider.value = 0.75f;
        Assert.Equal("0.75", label.text);
        Assert.Equal(0.75f, look.MouseSensitivity);
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("MouseSensitivity"));

        // SetSensitivity clamps to its own range of 0.1 to 10, whose top is higher than the
        // slider's 5.
        look.SetSensitivity(20f);
        Assert.Equal(10f, PlayerPrefs.GetFloat("MouseSensitivity"));
        look.SetSensitivity(0f);
        Assert.Equal(0.1f, look.MouseSensitivity);
    }

    /// <summary>Runs frames for that long and gives the times at which a new sound was heard.</summary>
    static System.Collections.Generic.List<float> SoundTimes(float seconds)
    {
        System.Collections.Generic.List<float> times = new System.Collections.Generic.List<float>();
        // The 1e-4 margin keeps rounding in the accumulated Time.time from running one frame past
        // the end.
        for (float end = Time.time + seconds; Time.time < end - 1e-4f;)
        {
            int heard = Host.Heard.Count;
            Host.Frame();
            // A frame counts once, however many sounds it added.
            if (Host.Heard.Count > heard) times.Add(Time.time);
        }
        return times;
    }

    [Fact]
    public void TheFootstepLightShinesWhileMovingThenFadesToIdleAndOut()
    {
        Host.Reset();
        Rig rig = new Rig();
        FootstepLight footstep = rig.player.AddComponent<FootstepLight>();
        Light light = rig.player.GetComponent<Light>();
        rig.Start();

        // Half a second of walking puts the light at 2.
        rig.Walk(Keys.wKey, 0.5f);
        Assert.Equal(2f, light.intensity);
        // Runs frames until the light reaches 0.3, capped at 180 frames, so a light that never
        // dims fails the check instead of looping.
        for (int i = 0; i < 180 && light.intensity > 0.3f; i++) Host.Frame();
        Assert.Equal(0.3f, light.intensity, 3);
        // The idle level of 0.3 holds for at least 0.4 s; 1.2 s later the light is fully out and
        // currentIntensity reads 0 as well.
        Host.Run(0.4f);
        Assert.Equal(0.3f, light.intensity, 3);
        Host.Run(1.2f);
        Assert.Equal(0f, light.intensity);
        Assert.Equal(0f, footstep.currentIntensity);
    }

    [Fact]
    public void DarknessRacesTheHeartAndLightMemoryOrDialogueCalmIt()
    {
        Host.Reset();
        GameState.IsInMemory = GameState.IsDialogueActive = false;
        Rig rig = new Rig();
        rig.player.AddComponent<FootstepLight>();
        // The light starts at 0, so the rig is in darkness from the first frame.
        rig.player.GetComponent<Light>().intensity = 0f;
        HeartbeatController heart = Stage.Heart(rig.player, Stage.Clip("beat", 0.2f));
        rig.Start();

        // In darkness the interval shortens over time: it is about 1.5 after 5 s and at
        // minInterval by 18 s.
        Host.Run(5f);
        Assert.InRange(heart.currentInterval, 1.45f, 1.55f);
        Host.Run(13f);
        Assert.Equal(heart.minInterval, heart.currentInterval);
        // At the minimum, 9 to 11 beats fall within 3 s, about 0.3 s apart.
        System.Collections.Generic.List<float> beats = SoundTimes(3f);
        Assert.InRange(beats.Count, 9, 11);
        Assert.InRange(beats[beats.Count - 1] - beats[beats.Count - 2], 0.29f, 0.35f);

        // Walking lights the footstep light, which puts the interval straight back to 2.
        rig.Walk(Keys.wKey, 0.3f);
        Assert.Equal(2f, heart.currentInterval);

        Host.Run(15f);
        Assert.True(heart.currentInterval < 1f);
        // Entering a memory also resets the interval to 2 and keeps the heart silent for 3 s. An
        // active dialogue resets it to 2 as well.
        GameState.IsInMemory = true;
        Host.Frame();
        Assert.Equal(2f, heart.currentInterval);
        Assert.Empty(SoundTimes(3f));
        GameState.IsInMemory = false;

        Host.Run(15f);
        GameState.IsDialogueActive = true;
        Host.Frame();
        Assert.Equal(2f, heart.currentInterval);
        GameState.IsDialogueActive = false;
    }

    [Fact]
    public void ThePanicHeartbeatQuickensUntilItsEndOrAStop()
    {
        Host.Reset();
        GameObject player = Stage.Make("Player");
        player.AddComponent<FootstepLight>();
        HeartbeatController heart = Stage.Heart(player, Stage.Clip("beat", 0.2f));
        // With darkThreshold at -1, the unlit player does not count as dark, so only the panic
        // beat is heard.
        Host.Set(heart, "darkThreshold", -1f);
        player.SetActive(true);
        Host.Frame();

        // A panic with arguments 2 and 0.3 gives 4 beats whose gaps shrink, and none in the 2 s
        // after.
        heart.StartPanicHeartbeat(2f, 0.3f);
        System.Collections.Generic.List<float> beats = SoundTimes(2.5f);
        Assert.Equal(4, beats.Count);
        Assert.True(beats[3] - beats[2] < beats[1] - beats[0]);
        Assert.Empty(SoundTimes(2f));

        heart.StartPanicHeartbeat(10f);
        Host.Run(1f);
        // StopPanicHeartbeat and ResetHeartbeat each end a 10 s panic early, leaving 2 s of
        // silence.
        heart.StopPanicHeartbeat();
        Assert.Empty(SoundTimes(2f));

        heart.StartPanicHeartbeat(10f);
        Host.Run(1f);
        heart.ResetHeartbeat();
        Assert.Empty(SoundTimes(2f));
    }

    /// <summary>
    /// Builds a rig standing in darkness at (3, 0, 3) with a heartbeat, subtitles, a clear vignette
    /// and a start point at (0, 0, -5). All of these are wired into a StandingPunishment.
    /// </summary>
    class Punishment
    {
        public Rig rig = new Rig();
        public HeartbeatController heart;
        public Image vignette;
        public TextMeshProUGUI subtitle;
        public Transform startPoint;
        public string[] phrases = { "Не стой.", "Иди дальше." };

        public Punishment()
        {
            rig.player.AddComponent<FootstepLight>();
            rig.player.GetComponent<Light>().intensity = 0f;
            heart = Stage.Heart(rig.player, Stage.Clip("beat", 0.2f));
            rig.player.transform.position = new Vector3(3, 0, 3);

            subtitle = Stage.Subtitles();
            vignette = Stage.Ui<Image>();
            vignette.color = new Color(0, 0, 0, 0);
            startPoint = Stage.Make("Start").transform;
            startPoint.position = new Vector3(0, 0, -5);

            StandingPunishment punishment = Stage.Add<StandingPunishment>("Punishment");
            Stage.Wire(punishment, ("panicPhrases", phrases), ("startPoint", startPoint), ("heartbeat", heart), ("playerMovement", rig.movement),
                ("playerBody", rig.player.transform), ("vignetteImage", vignette));
            punishment.gameObject.SetActive(true);
            rig.Start();
        }

        /// <summary>
        /// Waits up to the given seconds for the subtitle to show a phrase.
        /// </summary>
        public bool WaitForPhrase(float seconds) => Stage.Until(() => subtitle.text != "", seconds);
    }

    [Fact]
    public void StandingStillWithARacingHeartSendsThePlayerBackToTheStart()
    {
        Host.Reset();
        GameState.IsInMemory = GameState.IsDialogueActive = GameState.IsPanicking = false;
        Punishment p = new Punishment();

        // Standing in the dark, a phrase appears within 20 s, by which time the heart is at its
        // minimum interval.
        Assert.True(p.WaitForPhrase(20f));
        Assert.Contains(p.subtitle.text, p.phrases);
        Assert.Equal(p.heart.minInterval, p.heart.currentInterval);
        // 0.98 s after the phrase, the vignette alpha is 0.8 and the player has not moved. By 1.03
        // s they are at the start point with zero velocity, and the heart has slowed past 1.9 s.
        // The vignette is clear 1.6 s later.
        Host.Run(0.98f);
        Assert.Equal(0.8f, p.vignette.color.a, 2);
        Assert.Equal(new Vector3(3, 0, 3), p.rig.player.transform.position);
        Host.Run(0.05f);
        Assert.Equal(p.startPoint.position, p.rig.player.transform.position);
        Assert.Equal(Vector3.zero, p.rig.body.linearVelocity);
        Assert.True(p.heart.currentInterval > 1.9f);
        Host.Run(1.6f);
        Assert.Equal(0f, p.vignette.color.a);

        // Back at (3, 0, 3) in the dark, no phrase comes within the next 43 s and the player stays
        // put. A phrase then comes within the following 20 s.
        p.rig.player.transform.position = new Vector3(3, 0, 3);
        Host.Run(3f);
        Assert.False(p.WaitForPhrase(40f));
        Assert.Equal(new Vector3(3, 0, 3), p.rig.player.transform.position);
        Assert.True(p.WaitForPhrase(20f));
    }

    [Theory]
    [InlineData("memory")]
    [InlineData("dialogue")]
    [InlineData("panic")]
    [InlineData("movement off")]
    public void NoPunishmentWhileSomethingElseHoldsThePlayer(string holder)
    {
        // Any one of these holders keeps the punishment away for 25 s. The flags are cleared
        // afterwards so later tests start clean.
        Host.Reset();
        GameState.IsInMemory = holder == "memory";
        GameState.IsDialogueActive = holder == "dialogue";
        GameState.IsPanicking = holder == "panic";
        Punishment p = new Punishment();
        // The movement-off case disables the movement component after the rig is built.
        p.rig.movement.enabled = holder != "movement off";

        Assert.False(p.WaitForPhrase(25f));
        Assert.Equal(new Vector3(3, 0, 3), p.rig.player.transform.position);
        GameState.IsInMemory = GameState.IsDialogueActive = GameState.IsPanicking = false;
    }

    [Fact]
    public void CameraShakeJittersAroundTheRestPoseAndEndsThere()
    {
        Host.Reset();
        Rig rig = new Rig();
        CameraShake shake = rig.camera.AddComponent<CameraShake>();
        rig.Start();
        Vector3 rest = rig.camera.transform.localPosition;

        // A 0.1 shake moves the camera on the first frame by at most 0.15, and only in x and y.
        shake.Shake(0.5f, 0.1f);
        Host.Frame();
        Vector3 moved = rig.camera.transform.localPosition;
        Assert.NotEqual(rest, moved);
        Assert.InRange((moved - rest).magnitude, 0f, 0.15f);
        Assert.Equal(rest.z, moved.z);
        Host.Run(0.4f);
        // Shaking again at 0.4 s restarts the shake at 0.02. At 0.7 s the camera is still off
        // rest, within 0.03; by 1.0 s it is back exactly at rest.
        shake.Shake(0.5f, 0.02f);
        Host.Run(0.3f);
        Assert.InRange((rig.camera.transform.localPosition - rest).magnitude, 1e-6f, 0.03f);
        Host.Run(0.3f);
        Assert.Equal(rest, rig.camera.transform.localPosition);
    }
}
