// Stand-in for the Spil SDK's SpilGames.Unity.Utils types (ad and analytics service): ad types and the answer when an ad finishes.
namespace SpilGames.Unity.Utils
{
    public enum enumAdType { RewardVideo = 0, Interstitial = 1, MoreApps = 2 }

    // The reward an ad grants; present on SpilAdFinishedResponse only when the ad was watched through.
    public class RewardData { }

    public class SpilAdFinishedResponse
    {
        public RewardData reward;
    }
}
