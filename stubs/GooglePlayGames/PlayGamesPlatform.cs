// Stand-in for Google Play Games' PlayGamesPlatform (sign-in and achievements service): the sign-in is UnityEngine.Social's; it knows no achievement.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        private PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance { get { return instance; } }

        public static PlayGamesPlatform Activate() { return instance; }

        // The player's achievement: null, as none is known.
        public Achievement GetAchievement(string achievementId) { return null; }
    }
}
