// Stand-in for Google Play Games' PlayGamesPlatform (sign-in and achievements service): shares the sign-in of UnityEngine.Social; achievements come from an in-memory store a test fills.
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        // Test-facing: the achievements the game's Play Games console defines, by achievement id.
        public static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        private PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance { get { return instance; } }

        public static PlayGamesPlatform Activate() { return instance; }

        // The signed-in player's achievement, its steps following the progress reported through Social; null when not signed in or unknown.
        public Achievement GetAchievement(string achievementId)
        {
            Achievement a;
            if (!UnityEngine.Social.signedIn || achievementId == null || !achievements.TryGetValue(achievementId, out a)) return null;
            double percent;
            if (UnityEngine.Social.reportedProgress.TryGetValue(achievementId, out percent))
            {
                int steps = (int)(percent / 100.0 * a.TotalSteps);
                a.CurrentSteps = steps < a.TotalSteps ? steps : a.TotalSteps;
            }
            return a;
        }
    }
}
