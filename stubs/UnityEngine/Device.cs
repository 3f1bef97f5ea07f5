// Stand-in for the Unity engine: the screen, the device, quality settings, the audio listener's volume and the engine's exception.
using System;

namespace UnityEngine
{
    // A portrait phone screen; whoever drives the engine may set another.
    public static class Screen
    {
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
        public static float dpi { get; set; } = 326f;
    }

    public static class SystemInfo
    {
        // The memory this machine gives the process, in megabytes; whoever drives the engine may set another device's.
        public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
