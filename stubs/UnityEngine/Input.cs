// Stand-in for the Unity engine: keyboard Input and KeyCode (keys pressed by the host).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        internal static void Press(KeyCode k)
        {
            pending.Add(k);
        }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (KeyCode k in pending) down.Add(k);
            pending.Clear();
        }

        // True during the one frame after the host pressed the key.
        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Quote = 39,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        E = 101,
        P = 112,
        Q = 113,
        X = 120,
        Y = 121,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }
}
