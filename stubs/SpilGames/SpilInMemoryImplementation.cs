// Stand-in for the Spil SDK's platform implementation (ad and analytics service): keeps events in memory, no ad unless a test makes one available.
using System.Collections.Generic;
using SpilGames.Unity.Utils;

namespace SpilGames.Unity.Implementations
{
    // One event sent to Spil: its name and values.
    public class SpilEvent
    {
        public string name;
        public Dictionary<string, string> values;
    }

    // What Spil.Instance is. The public members below are test-facing (reach them with (SpilInMemoryImplementation)Spil.Instance).
    public class SpilInMemoryImplementation : SpilUnityImplementationBase
    {
        // Every tracked event and custom event, in the order sent.
        public readonly List<SpilEvent> events = new List<SpilEvent>();
        // The ads that could be shown now; each is used up when it starts playing.
        public readonly HashSet<enumAdType> availableAds = new HashSet<enumAdType>();
        // The ad on screen, or null.
        public enumAdType? playingAd { get; private set; }

        protected override void SendCustomEventInternal(string eventName, Dictionary<string, string> dict)
        {
            events.Add(new SpilEvent { name = eventName, values = dict });
        }

        protected override void RequestAd(enumAdType adType)
        {
            if (availableAds.Contains(adType)) FireAdAvailable(adType);
            else FireAdNotAvailable(adType);
        }

        protected override void PlayAd(enumAdType adType)
        {
            if (playingAd != null || !availableAds.Contains(adType))
            {
                FireAdNotAvailable(adType);
                return;
            }
            availableAds.Remove(adType);
            playingAd = adType;
            FireAdStarted();
        }

        // Test-facing: an ad of this type comes in; raises OnAdAvailable(adType).
        public void MakeAdAvailable(enumAdType adType)
        {
            availableAds.Add(adType);
            FireAdAvailable(adType);
        }

        // Test-facing: the playing ad ends; raises OnAdFinished with reward set only when rewarded.
        // Returns false (and raises nothing) when no ad is playing.
        public bool FinishAd(bool rewarded)
        {
            if (playingAd == null) return false;
            playingAd = null;
            FireAdFinished(new SpilAdFinishedResponse { reward = rewarded ? new RewardData() : null });
            return true;
        }

        // Test-facing: forget events, ads and every handler attached to the ad events (objects of earlier tests are gone).
        public void Reset()
        {
            events.Clear();
            availableAds.Clear();
            playingAd = null;
            RemoveAllHandlers();
        }
    }
}
