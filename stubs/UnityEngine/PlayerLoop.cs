// Stand-in only (no Unity counterpart with this shape): the player loop that the host and the tests drive.
// One frame: the Destroy calls made between frames (a tap's: done before rendering, as Unity does); Time
// advances; due async operations and scene loads complete; Start; Update; Invoke calls and coroutines;
// OnFrame (other stand-ins' per-frame work); LateUpdate; WaitForEndOfFrame coroutines; Destroy calls of
// the frame; a LoadScene asked for during the frame.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static bool s_InFrame;

        // Other stand-ins (DOTween, Spine, web requests, ...) hook their per-frame work here.
        public static event Action OnFrame;

        // Raised by Reset, after the engine's state is cleared, for other stand-ins to clear theirs.
        public static event Action OnReset;

        public static int frameCount { get { return Time.frameCount; } }

        internal static bool InFrame { get { return s_InFrame; } }

        public static void RunFrame()
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.RunFrame called from inside a frame");
            s_InFrame = true;
            try
            {
                Lifecycle.ProcessDestroys();
                Time.Advance();
                AsyncOperation.ProcessDue();
                SceneManagement.SceneManager.ProcessFrameStart();
                Lifecycle.RunStarts();
                Lifecycle.RunUpdates();
                Invokes.Run();
                CoroutineRunner.RunPhase(false);
                RaiseOnFrame();
                Lifecycle.RunLateUpdates();
                CoroutineRunner.RunPhase(true);
                Lifecycle.ProcessDestroys();
                SceneManagement.SceneManager.ProcessFrameEnd();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        static void RaiseOnFrame()
        {
            Action handlers = OnFrame;
            if (handlers == null) return;
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Runs frames until the condition holds (checked before each frame); false if it still
        // doesn't after maxFrames frames.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        // Destroys every object (OnDisable/OnDestroy sent), clears coroutines, Invoke calls, the loaded
        // scenes (the registry of scenes is kept), Time and the quit flag, reloads PlayerPrefs from the
        // current persistentDataPath, then raises OnReset.
        public static void Reset()
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.Reset called from inside a frame");
            Lifecycle.DestroyAll();
            CoroutineRunner.Clear();
            Invokes.Clear();
            AsyncOperation.Clear();
            SceneManagement.SceneManager.ResetState();
            Resources.ClearCache();
            Time.Reset();
            Input.s_TapFrame = Input.s_DragFrame = -2;
            Application.ResetState();
            PlayerPrefs.Reload();
            Action handlers = OnReset;
            if (handlers != null) handlers();
        }
    }
}
