// Stand-in for the Spil SDK's SpilUnityImplementationBase (ad and analytics service): the ad events and the tracking calls the game makes, sent on as Spil's named events.
using System.Collections.Generic;
using SpilGames.Unity.Utils;

namespace SpilGames.Unity.Implementations
{
    /// <summary>
    /// Each tracking call builds its values and goes through SendCustomEvent, which copies the
    /// dictionary (or makes an empty one for null) before the abstract SendCustomEventInternal gets
    /// it. Ad requests and plays go to the abstract RequestAd and PlayAd, and the subclass answers
    /// through the Fire methods, which raise an event only when it has handlers.
    /// </summary>
    public abstract class SpilUnityImplementationBase
    {
        public delegate void AdAvailableEvent(enumAdType adType);
        public delegate void AdNotAvailableEvent(enumAdType adType);
        public delegate void AdStartedEvent();
        public delegate void AdFinishedEvent(SpilAdFinishedResponse response);

        public event AdAvailableEvent OnAdAvailable;
        public event AdNotAvailableEvent OnAdNotAvailable;
        public event AdStartedEvent OnAdStarted;
        public event AdFinishedEvent OnAdFinished;

        protected void FireAdAvailable(enumAdType adType) { if (OnAdAvailable != null) OnAdAvailable(adType); }
        protected void FireAdNotAvailable(enumAdType adType) { if (OnAdNotAvailable != null) OnAdNotAvailable(adType); }
        protected void FireAdStarted() { if (OnAdStarted != null) OnAdStarted(); }
        protected void FireAdFinished(SpilAdFinishedResponse response) { if (OnAdFinished != null) OnAdFinished(response); }

        protected void RemoveAllHandlers()
        {
            OnAdAvailable = null;
            OnAdNotAvailable = null;
            OnAdStarted = null;
            OnAdFinished = null;
        }

        public void SendCustomEvent(string eventName, Dictionary<string, string> dict = null)
        {
            SendCustomEventInternal(eventName, dict != null ? new Dictionary<string, string>(dict) : new Dictionary<string, string>());
        }

        protected abstract void SendCustomEventInternal(string eventName, Dictionary<string, string> dict);

        public void TrackLevelCompleteEvent(string levelName)
        {
            SendCustomEvent("levelComplete", new Dictionary<string, string> { { "level", levelName } });
        }

        public void TrackLevelFailedEvent(string levelName)
        {
            SendCustomEvent("levelFailed", new Dictionary<string, string> { { "level", levelName } });
        }

        public void TrackIAPPurchasedEvent(string skuId, string transactionId)
        {
            SendCustomEvent("iapPurchased", new Dictionary<string, string> { { "skuId", skuId }, { "transactionId", transactionId } });
        }

        public void TrackIAPRestoredEvent(string skuId, string originalTransactionId, string originalPurchaseDate)
        {
            SendCustomEvent("iapRestored", new Dictionary<string, string> {
                { "skuId", skuId }, { "originalTransactionId", originalTransactionId }, { "originalPurchaseDate", originalPurchaseDate } });
        }

        public void TrackIAPFailedEvent(string error, string skuId)
        {
            SendCustomEvent("iapFailed", new Dictionary<string, string> { { "error", error }, { "skuId", skuId } });
        }

        public void TrackShareEvent(string platform)
        {
            SendCustomEvent("share", new Dictionary<string, string> { { "platform", platform } });
        }

        public void SendRequestRewardVideoEvent()
        {
            SendCustomEvent("requestRewardVideo");
            RequestAd(enumAdType.RewardVideo);
        }

        public void PlayVideo() { PlayAd(enumAdType.RewardVideo); }

        public void PlayMoreApps() { PlayAd(enumAdType.MoreApps); }

        protected abstract void RequestAd(enumAdType adType);

        protected abstract void PlayAd(enumAdType adType);
    }
}
