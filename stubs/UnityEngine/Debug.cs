// Stands in for Unity's Debug, Mathf and Application; Unity is not rebuilt here.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public static class Application
    {
        // No engine sets it here: the program points it at the folder that holds the bundles.
        public static string streamingAssetsPath { get; set; }
    }
}
