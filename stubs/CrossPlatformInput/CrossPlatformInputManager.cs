// Stand-in for UnityStandardAssets.CrossPlatformInput (virtual joystick and buttons): an input device is not rebuilt; buttons and axes hold what the host sets, seen from the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public enum JoystickMode
    {
        Fixed,
        Movable
    }

    /// <summary>Virtual buttons and axes. A press or release made during frame N (or between frames N and N+1) counts as
    /// "Down"/"Up" during frame N+1 only; a button is held from its press to its release; an axis holds its value.</summary>
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly Dictionary<string, int> pressedFrame = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> releasedFrame = new Dictionary<string, int>();

        static CrossPlatformInputManager()
        {
            // A new engine (Engine.Reset) starts with no button held and every axis at rest.
            Engine.OnReset += () =>
            {
                axes.Clear();
                held.Clear();
                pressedFrame.Clear();
                releasedFrame.Clear();
            };
        }

        public static float GetAxis(string name)
        {
            float value;
            return axes.TryGetValue(name, out value) ? value : 0f;
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        public static bool GetButton(string name)
        {
            return held.Contains(name);
        }

        public static bool GetButtonDown(string name)
        {
            int frame;
            return pressedFrame.TryGetValue(name, out frame) && frame == Time.frameCount - 1;
        }

        public static bool GetButtonUp(string name)
        {
            int frame;
            return releasedFrame.TryGetValue(name, out frame) && frame == Time.frameCount - 1;
        }

        public static void SetButtonDown(string name)
        {
            if (held.Add(name))
                pressedFrame[name] = Time.frameCount;
        }

        public static void SetButtonUp(string name)
        {
            if (held.Remove(name))
                releasedFrame[name] = Time.frameCount;
        }
    }

    /// <summary>The on-screen joystick; it only holds its mode and whether the UI lets it show.</summary>
    public class Joystick : MonoBehaviour
    {
        public JoystickMode Mode;

        public static bool UIOpen { get; private set; }

        public static void OpenUI(bool open)
        {
            UIOpen = open;
        }
    }
}
