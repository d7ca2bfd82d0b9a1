using System.Linq;
using Rollercoaster;
using RollerCoaster.Host;
using SpilGames.Unity.Implementations;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Xunit;

namespace RollerCoaster.Tests
{
    // In a level: hints, the shop the hint button opens, and what the game and its result send to Spil and to the
    // achievements service
    public class HintTests : GameTest
    {
        // Boots with that progress and those hints, loads the level from the map and runs past its flyover; the map's
        // own tracking (ShopTests) left out
        void Enter(int level, int reached, int played, int hints = 0)
        {
            Play(level, reached, played, hints);
            PastTheFlyover();
            Assert.Equal(level, Level.idx);
            // Only events sent after entering the level count, so the boot and the map's own
            // tracking never reach the assertions.
            Spil.events.Clear();
        }

        // What HintSystem shows: the quad it centres on the tap, the hint's fade (its material's alpha) and the copy of
        // the scene it asks the camera for
        static Transform HintQuad => GameObject.Find("HintQuad").transform;
        static float HintAlpha => HintQuad.GetComponent<MeshRenderer>().material.GetFloat("GlobalAlphaValue");
        static Mesh HintMesh => GameObject.Find("HintGeometry").GetComponent<MeshFilter>().mesh;

        // ---- Hints

        [Fact]
        public void AHintShowsTheSolutionAroundTheTapForTheHintsTimeUsesOneHintAndSaves()
        {
            Enter(3, reached: 4, played: 4, hints: 2);
            Camera camera = Gui.stateGame.cameraController.GetComponent<Camera>();

            Press("HintButton");
            Assert.Contains("mode hint", Game.Describe());
            Tap(Screen(16, 2)); // on the level's solution, from the Start's end (8, 4) to the End (24, 0)

            Assert.True(Gui.stateGame.hintVisible);
            Assert.True((HintQuad.position - new Vector3(16, 2, 0)).magnitude < 0.01f);
            // The one command buffer is the copy of the scene the hint asks for. It must be
            // removed again once the hint has faded out.
            Assert.Equal(1, camera.commandBufferCount);
            Assert.Contains("hint: the solution shown around (16.0, 2.0, 0.0)", Game.Describe());
            // The hint mesh is the solution's track, built while loading: from the Start station past the End, and
            // through the point tapped
            Vector3[] solution = HintMesh.vertices;
            Assert.InRange(solution.Min(v => v.x), -1f, 0f);
            Assert.InRange(solution.Max(v => v.x), 32f, 33f);
            Assert.Contains(solution, v => Mathf.Abs(v.x - 16f) < 1f && Mathf.Abs(v.y - 2f) < 1f);
            Assert.Equal(2, PathsManager.instance.paths.Count); // not built for the player

            // One hint used and saved; the mode goes back to the camera
            Assert.Equal(1, Player.hintsAvailable);
            Assert.Equal("1", Gui.hintsAvailableNumTxt.text);
            Assert.Contains("mode camera", Game.Describe());
            Assert.Contains("Hint_on_screen", OneShots);
            // Exactly these two events are sent, in this order: the per-level count first, then
            // the total.
            Assert.Equal(new[] { "Hints_Level_3", "TotalHints" }, Spil.events.Select(e => e.name));

            // It fades in within half a second and stays for the hint's time, then fades out
            Game.Run(30);
            Assert.Equal(1f, HintAlpha, 3);
            // At 60 frames a second the hint is still up 3 frames before hintDuration has passed
            // since the tap (30 + hintDuration * 60 - 33 frames), and gone at exactly
            // hintDuration.
            Game.Run((int)(Gui.hintDuration * 60) - 33);
            Assert.True(Gui.stateGame.hintVisible);
            Game.Run(3);
            Assert.False(Gui.stateGame.hintVisible);
            Assert.DoesNotContain("hint:", Game.Describe());
            Game.Run(30);
            // The fade-out also takes about half a second (30 frames). Only after it does the
            // command buffer go.
            Assert.True(HintAlpha <= 0f);
            Assert.Equal(0, camera.commandBufferCount);

            // The used hint was saved, so it is still spent after a restart.
            Restart();
            Assert.Equal(1, Player.hintsAvailable);
        }

        [Fact]
        public void WithNoHintLeftTheHintButtonOpensTheShopInstead()
        {
            Enter(3, reached: 4, played: 4);

            Press("HintButton");
            Assert.True(ShopGui.IsOpen());
            // The shop is parented under the game's own canvas, not opened as a separate screen.
            Assert.Same(Gui.GetComponentInChildren<Canvas>().transform, ShopGui.instance.transform.parent);
            Assert.Contains("mode camera", Game.Describe());
            Assert.Contains("shop open", Game.Describe());

            Press("CloseShop");
            // Closing the shop leaves the camera mode, so this tap is not taken as a hint request.
            Tap(Screen(16, 2));
            Assert.False(Gui.stateGame.hintVisible);
            Assert.Empty(Spil.events);
            Assert.Equal(0, Player.hintsAvailable);
        }

        [Fact]
        public void WhileAHintIsShownEditingAndTheRunAreRefused()
        {
            Enter(3, reached: 4, played: 4, hints: 2);
            Press("HintButton");
            Tap(Screen(16, 2));

            foreach (string button in new[] { "HintButton", "DrawMode", "Delete", "Play" })
            {
                Press(button, 1);
                Assert.Contains("mode camera", Game.Describe());
            }
            // A refused tool plays the error sound instead of switching mode.
            Assert.Contains("Error", OneShots);
            // Play is refused as well, so the stop button never appears.
            Assert.False(Gui.stopButton.activeSelf); // no run started
            Assert.Equal(1, Player.hintsAvailable);

            // Once it is over, the tools work again
            Game.Run((int)(Gui.hintDuration * 60));
            Press("DrawMode");
            Assert.Contains("mode draw rail", Game.Describe());
        }

        [Fact]
        public void ATapOnTheToolsOrTheHintButtonPressedAgainUsesNoHint()
        {
            Enter(3, reached: 4, played: 4, hints: 1);

            Press("HintButton");
            // These are screen pixels in the 1280 x 720 test screen, not world points like
            // Screen(16, 2).
            Tap(new Vector3(1210, 330, 0)); // on the tools down the right side
            Tap(new Vector3(640, 690, 0));  // on the budget and stars bar
            Assert.False(Gui.stateGame.hintVisible);
            // A tap on the interface neither shows a hint nor leaves hint mode.
            Assert.Contains("mode hint", Game.Describe()); // still waiting for a tap on the level

            Press("HintButton"); // put away
            Assert.Contains("mode camera", Game.Describe());
            Tap(Screen(16, 2));
            Assert.False(Gui.stateGame.hintVisible);
            Assert.Equal(1, Player.hintsAvailable);
            Assert.Empty(Spil.events);
        }

        [Fact]
        public void TheLastHintUsedSuggestsTheShopFiveSecondsLater()
        {
            Enter(3, reached: 4, played: 4, hints: 1);
            Press("HintButton");
            Tap(Screen(16, 2));
            Assert.Equal(0, Player.hintsAvailable);

            // The suggestion is timed at 300 frames (five seconds). It has not shown at 280 frames
            // but has by 305.
            Game.Run(280);
            Assert.NotEqual("OpenHintTooltip", Gui.hintTooltipAnimator.lastPlayed);
            Game.Run(25);
            Assert.Equal("OpenHintTooltip", Gui.hintTooltipAnimator.lastPlayed);
            Assert.Equal("STUCK? GET MORE HINTS IN THE SHOP!", Gui.hintTooltipText.text);
            Assert.Contains("hint tooltip: STUCK? GET MORE HINTS IN THE SHOP!", Game.Describe());
        }

        // ---- The shop in game

        [Fact]
        public void TheShopInGameSellsHintsOnlyWhenTheStorePaysAndTheButtonThenUsesThem()
        {
            Enter(3, reached: 4, played: 4);
            Press("HintButton");
            Press("BuyHints20");
            Assert.Equal(0, Player.hintsAvailable);
            // Until purchases are approved, the store declines. No hints are granted, and the
            // failure is reported with its error code.
            Assert.Equal("err_payment_declined", Assert.Single(Events("iapFailed")).values["error"]);

            StandInStore.ApprovePurchases = true;
            Press("BuyHints20");
            Assert.Equal(20, Player.hintsAvailable);
            Assert.Equal("20", Gui.hintsAvailableNumTxt.text);
            Assert.Equal("Hints_20", Assert.Single(Events("iapPurchased")).values["skuId"]);
            // A bought pack goes both to the purchase event and to the platform analytics
            // transactions.
            Assert.Equal("Hints_20", Assert.Single(Analytics.transactions).productId);

            Press("CloseShop");
            Press("HintButton");
            // With hints in stock the button no longer opens the shop.
            Assert.False(ShopGui.IsOpen());
            Tap(Screen(16, 2));
            Assert.True(Gui.stateGame.hintVisible);
            Assert.Equal(19, Player.hintsAvailable);
            Restart();
            Assert.Equal(19, Player.hintsAvailable);
        }

        // ---- Analytics in game

        [Fact]
        public void APieceThePlayerPlacesIsTrackedWithItsLevel()
        {
            Enter(3, reached: 4, played: 4);
            Assert.Empty(Spil.events); // the stations and the solution built while loading are not the player's

            DragPiece("Loop", 16, 8);
            SpilEvent loop = Assert.Single(Spil.events);
            Assert.Equal("Loop", loop.name);
            Assert.Equal("Level_3", loop.values["level"]);

            // A rail is not a special piece; a flip puts the piece down again, and that is tracked again
            Press("DrawMode");
            Drag(new Vector2(8, 4), new Vector2(10, 3));
            // The spent budget proves the rail was placed, even though placing it sent no event.
            Assert.True(Level.BudgetSpent(0) > 150);
            Assert.Single(Spil.events);
            // A double tap on the loop flips it, which places it again and tracks it a second
            // time.
            Tap(Screen(16, 8), 2);
            Assert.Equal(new[] { "Loop", "Loop" }, Spil.events.Select(e => e.name));
        }

        // ---- The result: level complete or failed, and the milestones

        // Draws the level's own solution (one rail from the Start station's end to the End), runs the coaster and
        // waits for the result
        static void Win()
        {
            // This only works for a level whose solution is a single plain rail with no prefab
            // piece.
            LevelEditingSerialized.StepSolution step = Assert.Single(Level.editingSerialized.solution);
            Assert.True(string.IsNullOrEmpty(step.namePrefab));
            Press("DrawMode");
            // The drag passes through the midpoint so the drawn rail follows the straight
            // solution.
            Drag(step.startPosition, (step.startPosition + step.endPosition) * 0.5f, step.endPosition);
            Press("Play", 1);
            // State 2 is the result screen.
            RunUntil(() => State == 2);
            // Following the solution collects every star the level offers.
            Assert.Equal(Level.starsAvailable, Level.StarsCollected());
        }

        // What the achievements service was told: the ids XSocial maps the game's ids to
        static string[] Reported(params string[] ids) =>
            ids.Select(id => XSocial.s_current._x_achs.Single(a => a._id == id)._id_android).OrderBy(s => s).ToArray();

        // (A crash fails the level the same way, under its own title: RunTests)
        [Fact]
        public void AFailedLevelReachesSpilWithItsNameWhenThePlayerGoesOn()
        {
            Enter(3, reached: 4, played: 4);
            Social.signedIn = true;
            // EndLevel is called directly rather than by running into a failure.
            StateGame.instance.EndLevel(false); // what the End piece calls
            // One second (60 frames) is enough to bring up the result screen.
            Game.Run(60);

            Assert.Equal(2, State);
            Assert.Equal(Localization.getText("RCCE.EndGame.TitleFailure").ToUpper(), Result.titleText.text);
            Assert.Empty(Social.reportedProgress); // no milestone for a failed level
            // Nothing is sent on the result screen itself. The failure goes out only when the
            // player continues, at state 3.
            Assert.Empty(Spil.events);

            Press("Continue");
            RunUntil(() => State == 3);
            // The level name is upper-case here but "Level_1" in the completion event.
            Assert.Equal("LEVEL_3", Assert.Single(Events("levelFailed")).values["level"]);
            Assert.Empty(Events("levelComplete"));
        }

        [Fact]
        public void AWonLevelReachesSpilWithItsNameStarsAndScore()
        {
            Enter(1, reached: 1, played: 1);
            Win();

            SpilEvent complete = Assert.Single(Events("Level_1_complete"));
            Assert.Equal("5", complete.values["stars"]);
            Assert.Equal(Player.maxScoreInLevels[0].ToString(), complete.values["score"]);
            // The generic completion event waits for Continue, like the failure event.
            Assert.Empty(Events("levelComplete"));

            RunUntil(() => Buttons.Press("Continue") && States.IsTransitioning); // a tap skips the count, then goes on
            RunUntil(() => State == 3);
            Assert.Equal("LEVEL_1", Assert.Single(Events("levelComplete")).values["level"]);
            Assert.Empty(Events("levelFailed"));
        }

        // Each won level reports the first level; 10 and 20 stars in one level; and each continent that the player's
        // progress, raised by this win, has got past (replays included)
        [Theory]
        [InlineData(1, 1, new[] { "com.telvivik.firstlevel" })]
        [InlineData(26, 27, new[] { "com.telvivik.firstlevel", "com.telvivik.10stars", "com.telvivik.20stars",
            "com.telvivik.europe", "com.telvivik.northamerica", "com.telvivik.southamerica" })]
        [InlineData(1, 36, new[] { "com.telvivik.firstlevel", "com.telvivik.europe", "com.telvivik.northamerica",
            "com.telvivik.southamerica", "com.telvivik.africa", "com.telvivik.asia" })]
        public void AWonLevelReportsTheMilestonesItReached(int level, int reached, string[] achievements)
        {
            // Progress played equals reached, so the win raises no progress beyond it.
            Enter(level, reached, played: reached);
            // Without sign-in, no milestone would be reported.
            Social.signedIn = true;
            Win();

            Assert.Equal(Reported(achievements), Social.reportedProgress.Keys.OrderBy(s => s));
            // Every milestone is reported as fully complete (100), never as partial progress.
            Assert.All(Social.reportedProgress.Values, progress => Assert.Equal(100.0, progress));
            // The game also marks each reported milestone completed in its own list.
            Assert.All(achievements, id => Assert.True(XSocial.s_current._x_achs.Single(a => a._id == id)._completed));
        }
    }
}
