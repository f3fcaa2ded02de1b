// Stand-in for the Unity engine's device and utility classes: SystemInfo, Screen, Input, KeyCode, Handheld, Debug.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Fixed device values, or ones read from the host machine; key state and logging go through
    /// EngineHost.
    /// </summary>
    public enum DeviceType
    {
        Handheld
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return EngineHost.DeviceId; } }
        public static string deviceModel { get { return Environment.MachineName + " (" + RuntimeInformation.OSArchitecture + ")"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        // No graphics device here.
        public static int graphicsMemorySize { get { return 0; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1024 by 768 here, unlike Unity, which gives the real screen size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public static class Input
    {
        // True during the frame after the host's PressKey.
        public static bool GetKeyUp(KeyCode key) { return EngineHost.s_frameKeys.Contains(key); }
    }

    public static class Handheld
    {
        // There is no shader cache to clear.
        public static void ClearShaderCache() { }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { EngineHost.Write(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Log(message); }

        internal static void LogException(Exception e)
        {
            Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }
}
