// Stand-in for UnityEngine.Time: frame time that the Engine advances by a fixed step, so runs repeat.
namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time, s_UnscaledTime, s_FixedTime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime;
        internal static bool s_InFixedStep;
        internal static int s_FrameCount;
        static float s_TimeScale = 1f;

        internal static void ResetAll()
        {
            s_Time = s_UnscaledTime = s_FixedTime = 0.0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_InFixedStep = false;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale
        {
            get => s_TimeScale;
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }
        public static int frameCount => s_FrameCount;
        /// <summary>Seconds since start: the sum of the fixed frame steps, unscaled (not the wall clock, so runs repeat).</summary>
        public static float realtimeSinceStartup => (float)s_UnscaledTime;
    }
}
