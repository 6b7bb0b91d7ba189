// Stand-in for the Unity engine: the keyboard and mouse of the input system, driven by Host.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal bool down, held, holdNext, pressNext, pressed;

        public bool isPressed => down;
        public bool wasPressedThisFrame => pressed;

        internal ButtonControl() { InputState.controls.Add(this); }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value, next;
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }

    /// <summary>What Host asked for becomes this frame's input when the frame begins, and is cleared when it ends.</summary>
    internal static class InputState
    {
        internal static readonly List<ButtonControl> controls = new List<ButtonControl>();

        internal static void BeginFrame()
        {
            foreach (ButtonControl c in controls)
            {
                bool was = c.held;
                c.held = c.holdNext;
                c.down = c.held || c.pressNext;
                c.pressed = c.pressNext || (c.held && !was);
                c.pressNext = false;
            }
            Vector2Control d = Mouse.current.delta;
            d.value = d.next;
            d.next = Vector2.zero;
        }

        internal static void EndFrame()
        {
            foreach (ButtonControl c in controls)
            {
                c.down = c.held;
                c.pressed = false;
            }
            Mouse.current.delta.value = Vector2.zero;
        }

        internal static void Clear()
        {
            foreach (ButtonControl c in controls)
                c.down = c.held = c.holdNext = c.pressNext = c.pressed = false;
            Mouse.current.delta.value = Mouse.current.delta.next = Vector2.zero;
        }
    }
}
