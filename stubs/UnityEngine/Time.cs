// Stand-in for the Unity engine: Time and the frame driver the host calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        // One frame is always 1/60 s of real time here (no wall clock).
        internal const double FrameSeconds = 1.0 / 60.0;

        // Waits given in float seconds count as done within this much (float rounding).
        internal const double Tolerance = 1e-5;

        internal static double timeD;
        internal static double unscaledD;
        private static float m_TimeScale = 1f;

        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get; internal set; } = (float)FrameSeconds;
        public static float unscaledTime { get { return (float)unscaledD; } }
        public static float realtimeSinceStartup { get { return (float)unscaledD; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return m_TimeScale; }
            set
            {
                if (value < 0f) throw new ArgumentException("Time.timeScale is out of range. Needs to be between 0 and 100.");
                m_TimeScale = value;
            }
        }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = (float)(FrameSeconds * m_TimeScale);
            timeD += FrameSeconds * m_TimeScale;
            unscaledD += FrameSeconds;
        }
    }

    // The host's part: drives frames, presses keys, loads scenes. Not part of Unity's API.
    public static class EngineHost
    {
        // One frame: time, input, Start, FixedUpdate, Update, coroutines, LateUpdate, destroys.
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            InControl.InputManager.BeginFrame();
            List<MonoBehaviour> list = MonoBehaviour.ticking;

            // Start for enabled behaviours on active objects not started yet (new ones included).
            for (int i = 0; i < list.Count; i++)
            {
                MonoBehaviour b = list[i];
                if (b.m_Started || b.m_Destroyed || !b.m_EnabledCalled) continue;
                b.m_Started = true;
                Messages.Call(b.m_Messages.Start, b);
            }
            Tick(list, 1);
            Tick(list, 2);
            Coroutine.RunAll();
            Tick(list, 3);
            Object.RunDestroys();
            list.RemoveAll(b => b.m_Destroyed);
        }

        private static void Tick(List<MonoBehaviour> list, int which)
        {
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = list[i];
                if (!b.m_Started || !b.m_EnabledCalled || b.m_Destroyed) continue;
                Action<MonoBehaviour> m = which == 1 ? b.m_Messages.FixedUpdate : which == 2 ? b.m_Messages.Update : b.m_Messages.LateUpdate;
                if (m != null) Messages.Call(m, b);
            }
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        // Frames until Time.time has advanced s (unscaled time while the game is paused).
        public static void Seconds(float s)
        {
            double start = Time.timeD, startReal = Time.unscaledD;
            while (true)
            {
                bool paused = Time.timeScale <= 0f;
                if (!paused && Time.timeD - start >= s - Time.Tolerance) return;
                if (paused && Time.unscaledD - startReal >= s - Time.Tolerance) return;
                Frame();
            }
        }

        // Input.GetKeyDown(k) is true during the next frame; the pad stops being the active device.
        public static void PressKey(KeyCode k)
        {
            Input.Press(k);
            InControl.InputManager.ActiveDevice = null;
        }

        // Raises SceneManager.sceneLoaded (single mode); objects are not torn down.
        public static void LoadScene(string name)
        {
            SceneManagement.SceneManager.Load(name);
        }
    }
}
