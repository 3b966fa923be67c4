// Stand-in for Unity's UnityEngine.Time: frame time moved by EngineLoop.RunFrame, not by the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        private static float frameDelta;

        private static bool inFixedStep;

        // Sums kept in double so long runs of small frames don't drift.
        private static double scaledSum;

        private static double unscaledSum;

        private static double fixedSum;

        public static float time
        {
            get { return (float)scaledSum; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDelta * timeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return frameDelta; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)unscaledSum; }
        }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static bool FixedStepDue
        {
            get { return fixedSum + fixedDeltaTime <= scaledSum; }
        }

        /// <summary>
        /// The delta is used exactly as given, whereas Unity caps Time.deltaTime at
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void BeginFrame(float delta)
        {
            frameDelta = delta;
            frameCount++;
            scaledSum += (double)delta * timeScale;
            unscaledSum += delta;
        }

        internal static void BeginFixedStep()
        {
            fixedSum += fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void SkipFixedSteps()
        {
            fixedSum = scaledSum;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }

        internal static void Reset()
        {
            frameDelta = 0f;
            scaledSum = 0;
            unscaledSum = 0;
            fixedSum = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
