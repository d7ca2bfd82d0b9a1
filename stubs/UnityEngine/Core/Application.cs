// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability and Debug: the player's settings, which the host can set, and the log.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public class Application
    {
        static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "RollerCoaster-persistent");

        // A folder the host or a test sets; it is created when read.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_PersistentDataPath); return s_PersistentDataPath; }
            set { s_PersistentDataPath = value; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static RuntimePlatform platform { get; } = RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        // Every address OpenURL was asked to open, in order.
        public static List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            openedURLs.Add(url);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message == null ? "Null" : message.ToString());
    }
}
