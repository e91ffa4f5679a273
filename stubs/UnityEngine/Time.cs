// Stand-in for the Unity engine (Time): not Unity's code. PlayerLoop.Step begins each frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float lastFrame;

        public static float deltaTime { get; private set; }

        public static float timeSinceLevelLoad { get; private set; }

        private static int frameCount;

        internal static void BeginFrame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0f : now - lastFrame;
            lastFrame = now;
            // Never reset by a level load, unlike Unity.
            timeSinceLevelLoad = now;
            frameCount++;
        }
    }
}
