// Stand-in for UnityEngine.Time (Unity is not available here): every frame lasts 1/60 s.
namespace UnityEngine
{
    public static class Time
    {
        const double Frame = 1.0 / 60.0;
        static double time_;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; } = (float)Frame;
        public static float unscaledDeltaTime => (float)Frame;
        public static float time => (float)time_;
        public static double timeAsDouble => time_;
        /// <summary>
        /// Unlike Unity's wall clock, this is frameCount sixtieths of a second, ignoring timeScale.
        /// </summary>
        public static float realtimeSinceStartup => (float)(frameCount * Frame);
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = (float)(Frame * timeScale);
            time_ += Frame * timeScale;
        }

        internal static void Reset()
        {
            time_ = 0;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = (float)Frame;
        }
    }
}
