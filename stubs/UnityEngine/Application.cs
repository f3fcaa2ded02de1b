// Stand-in for the Unity engine's Application: scene loading, OpenURL, Quit, persistentDataPath, platform.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";

        // A real folder; the host sets it with EngineHost.Reset.
        public static string persistentDataPath { get; internal set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityEngineStandIn");

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // Loads at the end of the frame.
        public static void LoadLevel(string a_name) { EngineHost.s_pendingScene = a_name; }

        // There is no browser: the URL is logged.
        public static void OpenURL(string a_url) { EngineHost.Write("OpenURL: " + a_url); }

        public static void Quit()
        {
            if (EngineHost.HasQuit)
                return;
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(EngineHost.s_behaviours))
                if (!mb.m_destroyed && mb.m_awoken)
                    mb.Send("OnApplicationQuit");
            foreach (GameObject go in EngineHost.Objects)
                EngineHost.DestroyNow(go);
            EngineHost.HasQuit = true;
        }
    }
}
