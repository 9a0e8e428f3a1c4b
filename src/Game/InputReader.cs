using System;
using System.Reflection;
using HarmonyLib;
using InControl;
using UnityEngine;

namespace FriendsCardBar.Game
{
    /// Reads the quick-menu hold key and the digit picks. Nothing is read while
    /// chat has input. Never consumes input, so other handlers still see it.
    internal static class InputReader
    {
        internal static bool FakeChat;
        internal static bool FakeQuick;

        /// <summary>
        /// Looked up once. If the type or field is absent, this stays null and ChatOpen reads
        /// false.
        /// </summary>
        private static readonly FieldInfo chatLock = AccessTools.Field(
            AccessTools.TypeByName("BetterChat.BetterChat"), "isLockingInput");

        /// Chat has input — only true with BetterChat installed.
        public static bool ChatOpen
        {
            get
            {
                if (FakeChat) return true;
                // A static field read with no target; any failure counts as chat closed.
                try { return chatLock != null && (bool)chatLock.GetValue(null); }
                catch { return false; }
            }
        }

        /// The hold-to-open key: back quote, or the controller's right stick button.
        public static bool QuickHeld
        {
            get
            {
                if (FakeQuick) return true;
                // FakeQuick above skips this check; real keys are ignored while chat has input.
                if (ChatOpen) return false;
                if (Input.GetKey(KeyCode.BackQuote)) return true;
                try
                {
                    InputDevice device = InputManager.ActiveDevice;
                    return device != null && device.RightStickButton.IsPressed;
                }
                catch { return false; }
            }
        }

        /// Fires `digit` once per digit pressed this frame: top row and numpad;
        /// the controller's Action4 button counts as 0.
        public static void Poll(Action<int> digit)
        {
            if (ChatOpen) return;
            for (int i = 0; i <= 9; i++)
            {
                // Alpha0–Alpha9 and Keypad0–Keypad9 are consecutive enum values, hence + i.
                // Pressing both in one frame fires the digit twice.
                if (Input.GetKeyDown(KeyCode.Alpha0 + i) ||
                    Input.GetKeyDown(KeyCode.Keypad0 + i)) digit(i);
            }
            try
            {
                InputDevice device = InputManager.ActiveDevice;
                // Can fire in the same frame as a keyboard 0, giving two calls with 0.
                if (device != null && device.Action4.WasPressed) digit(0);
            }
            catch { }
        }
    }
}
