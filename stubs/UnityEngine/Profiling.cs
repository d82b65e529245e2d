// Stand-in for Unity's UnityEngine.Profiling.Profiler: settings are kept, samples are not taken.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static int maxNumberOfSamplesPerFrame { get; set; } = 65536;

        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}
