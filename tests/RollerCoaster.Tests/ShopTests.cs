/*
 * Plays the shop, the rewarded video, ads and the all-stars achievement through pressed buttons
 * and through the Spil, store, Social and Analytics objects that each test can steer. Each test
 * checks the player's hints, ads flag and next-video time, the events sent, and whether the save
 * file was written. A purchase fails unless StandInStore.ApprovePurchases is set. A reward video
 * plays only once it is made available, and it gives a hint only when the player asked for it and
 * watched it to the end. Restart shows that hints, the ads flag and the video wait are read back
 * from the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rollercoaster;
using RollerCoaster.Host;
using SpilGames.Unity.Implementations;
using SpilGames.Unity.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Xunit;

namespace RollerCoaster.Tests
{
    // The shop, the rewarded video, ads, achievements and the analytics that the menus send
    public class ShopTests : GameTest
    {
        static ShopGui Shop => ShopGui.instance;
        /// <summary>
        /// The shop has no canvas of its own; it is found under the Canvas of whichever state
        /// screen opened it.
        /// </summary>
        static Transform CanvasOf(string state) => GameObject.Find(state).GetComponentInChildren<Canvas>().transform;

        /// <summary>
        /// The tests take the presence of GIF.dat in the game's folder as the sign that progress
        /// was written.
        /// </summary>
        bool Saved => File.Exists(Path.Combine(folder, "GIF.dat"));

        // Boots, opens the shop and asks for a video (one is available), watched to the end or closed before
        void WatchVideo(bool toTheEnd)
        {
            Start();
            Press("Shop");
            // Without an available video, WatchAd only sends a request and nothing plays.
            Spil.availableAds.Add(enumAdType.RewardVideo);
            Press("WatchAd");
            // FinishAd decides the reward: true is watched to the end, false is closed before it.
            Spil.FinishAd(toTheEnd);
            // One frame lets the game act on the finished ad before the checks.
            Game.Run(1);
        }

        // Shop

        [Fact]
        public void TheShopOpensFromTheMainMenuAndTheWorldMapWithTheStoresPrices()
        {
            StartWithProgress(p => p.maxLevelPlayed = 1); // no map tutorial, whose vignette holds the screen
            Press("Shop");
            Assert.True(ShopGui.IsOpen());
            Assert.Equal("Open", Shop.anim.lastPlayed);
            // The same instance later moves under the world map's canvas, as checked below.
            Assert.Same(CanvasOf("MainMenu"), Shop.transform.parent);
            // All three prices come from the store as formatted text.
            Assert.Equal(new[] { "0.99 EUR", "0.99 EUR", "0.99 EUR" }, new[] { Shop.price20.text, Shop.price40.text, Shop.priceAds.text });
            Assert.True(Shop.buttonBuyAds.activeSelf);
            Assert.False(Shop.removeAdsOwned.activeSelf);
            Assert.False(Shop.timerTooltip.activeSelf); // a video can be asked for now

            Press("CloseShop");
            Assert.False(ShopGui.IsOpen());
            Assert.Equal("Close", Shop.anim.lastPlayed);

            Press("Play", 60);
            Press("Shop");
            Assert.True(ShopGui.IsOpen());
            Assert.Same(CanvasOf("WorldMap"), Shop.transform.parent);
        }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothingAndIsTrackedAsFailed()
        {
            // The store declines payments unless ApprovePurchases is set, so each of the three
            // purchases fails.
            Start();
            Press("Shop");
            Press("BuyHints20");
            Press("BuyHints40");
            Press("BuyRemoveAds");

            Assert.Equal(0, Player.hintsAvailable);
            Assert.False(Player.adsDisabled);
            Assert.False(Saved);
            List<SpilEvent> failed = Events("iapFailed");
            // The failures are tracked in the order of the presses, one event for each product id.
            Assert.Equal(new[] { "Hints_20", "Hints_40", "Disable_ADS" }, failed.Select(e => e.values["skuId"]));
            Assert.All(failed, e => Assert.Equal("err_payment_declined", e.values["error"]));
            Assert.Empty(Events("iapPurchased"));
            // Only approved purchases reach Unity Analytics as transactions.
            Assert.Empty(Analytics.transactions);
            // The waiting screen shown during a purchase is gone once it fails.
            Assert.Null(GameObject.Find("WaitingGui")); // the wait is over
            Assert.True(Shop.buttonBuyAds.activeSelf);
        }

        [Fact]
        public void AnApprovedPurchaseAddsItsHintsOrDisablesAdsAndIsSaved()
        {
            Start();
            Press("Shop");
            // From here every purchase is approved; the packs add up, 20 then 40 giving 60.
            StandInStore.ApprovePurchases = true;
            Press("BuyHints20");
            Assert.Equal(20, Player.hintsAvailable);
            Press("BuyHints40");
            Assert.Equal(60, Player.hintsAvailable);
            Assert.False(Player.adsDisabled);
            Press("BuyRemoveAds");
            Assert.True(Player.adsDisabled);
            Assert.True(Shop.removeAdsOwned.activeSelf);
            Assert.False(Shop.buttonBuyAds.activeSelf); // remove-ads is owned: no button to buy it again

            List<SpilEvent> purchased = Events("iapPurchased");
            Assert.Equal(new[] { "Hints_20", "Hints_40", "Disable_ADS" }, purchased.Select(e => e.values["skuId"]));
            // Each approved purchase carries a transaction id from the store.
            Assert.All(purchased, e => Assert.False(string.IsNullOrEmpty(e.values["transactionId"])));
            Assert.Empty(Events("iapFailed"));
            Assert.Equal(new[] { "Hints_20", "Hints_40", "Disable_ADS" }, Analytics.transactions.Select(t => t.productId));
            // Each transaction carries the store's price: 0.99 in EUR.
            Assert.All(Analytics.transactions, t => { Assert.Equal(0.99m, t.amount); Assert.Equal("EUR", t.currency); });

            // It is reset so the restart cannot buy anything; what follows is read back from the
            // save.
            StandInStore.ApprovePurchases = false;
            Restart();
            Assert.Equal(60, Player.hintsAvailable);
            Assert.True(Player.adsDisabled);
            Press("Shop");
            Assert.True(Shop.removeAdsOwned.activeSelf);
            Assert.False(Shop.buttonBuyAds.activeSelf);
        }

        [Fact]
        public void WithNoNetworkTheShopsButtonsAreOff()
        {
            // The network is off before boot, so the shop opens without prices.
            Application.internetReachability = NetworkReachability.NotReachable;
            Start();
            Press("Shop");

            Assert.True(ShopGui.IsOpen());
            Assert.Equal(new[] { "---", "---", "---" }, new[] { Shop.price20.text, Shop.price40.text, Shop.priceAds.text });
            foreach (string button in new[] { "BuyHints20", "BuyHints40", "BuyRemoveAds", "WatchAd" })
                Assert.False(Buttons.Press(button), button + " is on");
            // The watch-ad button is greyed by overriding its sprite.
            Assert.Equal(Shop.inactiveButton, Shop.watchAdButton.overrideSprite);
            // No event at all is sent while offline.
            Assert.Empty(Spil.events);
            Assert.Equal(0, Player.hintsAvailable);

            // The network comes back while the shop is open: a video can be asked for again
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            // The shop checks reachability per frame, so one frame clears the override and turns
            // the buttons on again.
            Game.Run(1);
            Assert.Null(Shop.watchAdButton.overrideSprite);
            Press("WatchAd");
            Assert.Single(Events("requestRewardVideo"));
        }

        [Fact]
        public void TheNetworkLostWhileTheShopIsOpenTurnsItsButtonsOff()
        {
            Start();
            Press("Shop");
            Assert.Equal("0.99 EUR", Shop.price20.text);

            Application.internetReachability = NetworkReachability.NotReachable;
            // One frame is enough for the open shop to see the loss.
            Game.Run(1);
            Assert.Equal("---", Shop.price20.text);
            Assert.False(Buttons.Press("BuyHints20"));
            Assert.False(Buttons.Press("WatchAd"));
            Assert.Empty(Spil.events);
        }

        // Rewarded video

        [Fact]
        public void WithNoVideoAvailableWatchAdGivesNoHint()
        {
            Start();
            Press("Shop");
            // The request is sent with no video available, so nothing plays and no wait starts.
            Press("WatchAd");

            Assert.Single(Events("requestRewardVideo"));
            Assert.Null(Spil.playingAd);
            Assert.Equal(0, Player.hintsAvailable);
            Assert.False(Shop.timerTooltip.activeSelf);
            Assert.False(Saved);

            // A video that comes in later, unasked, is shown (ads are on) but its reward gives no hint
            Spil.MakeAdAvailable(enumAdType.RewardVideo);
            // With ads on, a video that becomes available is played at once.
            Assert.Equal(enumAdType.RewardVideo, Spil.playingAd);
            Spil.FinishAd(true);
            Game.Run(1);
            Assert.Equal(0, Player.hintsAvailable);
            Assert.False(Shop.timerTooltip.activeSelf);
        }

        [Fact]
        public void AVideoWatchedToTheEndGivesOneHintThenTheShopShowsTheFiveMinuteWait()
        {
            Start();
            Press("Shop");
            Spil.availableAds.Add(enumAdType.RewardVideo);
            Press("WatchAd");
            Assert.Equal(enumAdType.RewardVideo, Spil.playingAd);
            Assert.Equal(0, Player.hintsAvailable);

            // FinishAd returns true here, since a video was playing.
            Assert.True(Spil.FinishAd(true));
            Game.Run(1);
            Assert.Equal(1, Player.hintsAvailable);
            // The next video comes five minutes after the reward; the range allows for the time
            // the test takes.
            TimeSpan wait = Player.timeOfNextVideoAvailable - DateTime.Now;
            Assert.InRange(wait.TotalSeconds, 290, 300);
            Assert.True(Shop.timerTooltip.activeSelf);
            // The countdown shows minutes and seconds, 04:xx or 05:xx just after the reward.
            Assert.Matches("^New video in 0[45]:[0-5][0-9]$", Shop.timerTooltipText.text);
            Assert.Equal(Shop.inactiveButton, Shop.watchAdButton.overrideSprite);
            // The hint and the wait are saved at once.
            Assert.True(Saved);
        }

        [Fact]
        public void DuringTheWaitWatchAdRefusesAndTheWaitSurvivesARestart()
        {
            // The wait has started, so the next request is refused.
            WatchVideo(toTheEnd: true);

            Spil.availableAds.Add(enumAdType.RewardVideo);
            Press("WatchAd");
            // The refusal plays the Error sound and asks the service for nothing.
            Assert.Contains("Error", OneShots);
            Assert.Single(Events("requestRewardVideo")); // no second video asked for
            Assert.Null(Spil.playingAd);
            Assert.Equal(1, Player.hintsAvailable);

            Restart();
            Assert.Equal(1, Player.hintsAvailable);
            // The wait is kept as a point in time, so it runs on across the restart: 280 to 300
            // seconds remain.
            Assert.InRange((Player.timeOfNextVideoAvailable - DateTime.Now).TotalSeconds, 280, 300);
            Press("Shop");
            Assert.True(Shop.timerTooltip.activeSelf);
        }

        [Fact]
        public void AVideoClosedBeforeItsEndGivesNoHintAndNoWait()
        {
            WatchVideo(toTheEnd: false);

            Assert.Equal(0, Player.hintsAvailable);
            Assert.False(Shop.timerTooltip.activeSelf);
            Assert.False(Saved);
        }

        // Ads

        [Fact]
        public void OnlyRewardVideosAndMoreAppsArePlayedWithMusicAndSoundMutedMeanwhile()
        {
            Start();
            // An interstitial is never played, even with ads on.
            Spil.MakeAdAvailable(enumAdType.Interstitial);
            Assert.Null(Spil.playingAd);

            Spil.MakeAdAvailable(enumAdType.MoreApps);
            // While MoreApps plays, music and sound effects are off and the music source is muted.
            Assert.Equal(enumAdType.MoreApps, Spil.playingAd);
            Assert.False(MusicManager.musicActive);
            Assert.False(AudioManager.sfxActive);
            Assert.True(Music.mute);

            // Closing the ad, even early, turns music and sound back on.
            Spil.FinishAd(false);
            Assert.True(MusicManager.musicActive);
            Assert.True(AudioManager.sfxActive);
            Assert.False(Music.mute);
        }

        [Fact]
        public void WithAdsDisabledOnlyAVideoThePlayerAsksForIsPlayed()
        {
            StartWithProgress(p => p.adsDisabled = true);
            Assert.True(Player.adsDisabled);
            // With ads disabled neither ad plays when it comes in, but the reward video stays
            // available.
            Spil.MakeAdAvailable(enumAdType.MoreApps);
            Spil.MakeAdAvailable(enumAdType.RewardVideo);
            Assert.Null(Spil.playingAd);

            Press("Shop");
            // A video the player asks for still plays, and its reward gives a hint.
            Press("WatchAd"); // the reward video that came in is still there
            Assert.Equal(enumAdType.RewardVideo, Spil.playingAd);
            Spil.FinishAd(true);
            Assert.Equal(1, Player.hintsAvailable);
        }

        // Achievements and analytics

        static void AllStars(Player p)
        {
            // Each level's best stars are set to the stars it offers, so the total is every star
            // in the game.
            for (int i = 0; i < Player.levelsNum; i++)
                p.maxStarsCollectedInLevels[i] = p.starsAvailableInLevels[i];
            p.maxLevelPlayed = 35;
            p.maxLevelReached = 36;
            // The continent reached follows from the level reached, and the map is unlocked up to
            // it, so no unlock clip runs.
            p.UpdateReachedContinent();
            p.maxContinentUnlocked = p.maxContinentReached;
        }

        /// <summary>
        /// Single throws unless exactly one achievement has this id.
        /// </summary>
        static XAchievement Achievement(string id) => XSocial.s_current._x_achs.Single(a => a._id == id);

        [Fact]
        public void AllTheStarsReachTheAchievementsServiceWhenTheMapOpens()
        {
            StartWithProgress(AllStars);
            // The report is sent only while signed in.
            Social.signedIn = true;
            Press("Play", 60);

            Assert.Equal(3, State);
            XAchievement allStars = Achievement("com.telvivik.allstars");
            // Progress is reported as a percentage under the Android id, and only that one
            // achievement is reported.
            Assert.Equal(100.0, Social.reportedProgress[allStars._id_android]);
            Assert.Single(Social.reportedProgress);
            Assert.True(allStars._completed); // read back from the service after the report
            // Completion and the step are read back from the service after the report.
            Assert.Equal(1, allStars._current_step);

            // And the return to the map is tracked with the player's totals
            SpilEvent played = Assert.Single(Events("Level_35_played"));
            Assert.Equal("445", played.values["stars"]);
            // totalSscore is the event's key as spelled; no level has a score here, so it is 0.
            Assert.Equal("0", played.values["totalSscore"]);
        }

        [Fact]
        public void NotSignedInTheServiceRefusesTheAchievementAndTheMapGoesOn()
        {
            StartWithProgress(AllStars);
            Press("Play", 60);

            // Not signed in, nothing is reported, and the end-game popup still opens.
            Assert.Empty(Social.reportedProgress);
            Assert.False(Achievement("com.telvivik.allstars")._completed);
            Assert.Equal(3, State);
            Assert.Single(Events("Level_35_played"));
            Assert.Equal("Open", GameObject.Find("EndGamePopup").GetComponent<Animator>().lastPlayed);
        }

        [Fact]
        public void OneStarShortOfAllNoAchievementIsReported()
        {
            StartWithProgress(p =>
            {
                AllStars(p);
                // Index 34 is level 35; one star fewer gives 444.
                p.maxStarsCollectedInLevels[34]--;
                // A best score of 700 in level 1 is the only score, so it becomes the total.
                p.maxScoreInLevels[0] = 700;
            });
            Social.signedIn = true;
            Press("Play", 60);

            Assert.Empty(Social.reportedProgress);
            SpilEvent played = Assert.Single(Events("Level_35_played"));
            Assert.Equal("444", played.values["stars"]);
            Assert.Equal("700", played.values["totalSscore"]);
        }

        [Fact]
        public void AMapOpenedBeforeAnyLevelIsPlayedTracksNothing()
        {
            // Fresh progress with nothing played: the map sends no event and no report, even when
            // signed in.
            Social.signedIn = true;
            Start();
            Press("Play", 60);
            Assert.Empty(Spil.events);
            Assert.Empty(Social.reportedProgress);
        }
    }
}
