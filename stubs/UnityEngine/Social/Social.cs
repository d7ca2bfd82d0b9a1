// Stand-in for Unity's UnityEngine.Social (sign-in and achievements service): not signed in unless a test signs in; reported achievement progress is kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        // Test-facing: whether the player signs in when asked (default false: the sign-in fails).
        public static bool signedIn = false;
        // Test-facing: the progress (percent) reported for each achievement id, the highest reported kept.
        public static readonly Dictionary<string, double> reportedProgress = new Dictionary<string, double>();

        private static readonly LocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!signedIn || achievementID == null)
            {
                if (callback != null) callback(false);
                return;
            }
            double before;
            if (!reportedProgress.TryGetValue(achievementID, out before) || progress > before)
                reportedProgress[achievementID] = progress;
            if (callback != null) callback(true);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            if (signedIn)
                foreach (KeyValuePair<string, double> kv in reportedProgress)
                    list.Add(new KeptAchievement { id = kv.Key, percentCompleted = kv.Value });
            callback(list.ToArray());
        }

        private class LocalUser : ILocalUser
        {
            public string id { get { return signedIn ? "local" : ""; } }
            public string userName { get { return signedIn ? "local" : ""; } }

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null) callback(signedIn);
            }
        }

        private class KeptAchievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }
    }
}
