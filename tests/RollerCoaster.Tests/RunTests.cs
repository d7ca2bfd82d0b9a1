using System.Collections.Generic;
using System.Linq;
using Rollercoaster;
using RollerCoaster.Host;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    // Playing a level, part 2: run the coaster over the track, collect stars, lose or reach the End, the result and the
    // progress it saves
    public class RunTests : GameTest
    {
        // Boots with every level before this one won with all its stars, loads it from the map, and runs past its
        // flyover and its unlock popup
        void Play(int level)
        {
            Play(level, reached: level, played: level);
            PastTheFlyover();
            // Closed only when open, since not every level opens an unlock popup.
            if (UnlockPopupGui.IsOpen())
                Press("ClosePopup");
            Assert.Equal(level, Level.idx);
        }

        // The level's own solution, built as LevelLoader builds it: each rail drawn from its start to its end, each
        // piece put with its first point at its start (as placed, not centred on a touch); changed by `change` first
        static void BuildSolution(System.Action<List<LevelEditingSerialized.StepSolution>> change = null)
        {
            // A copy of the list, so adding or removing steps here leaves the level's own solution
            // list as it is.
            List<LevelEditingSerialized.StepSolution> steps = Level.editingSerialized.solution.ToList();
            change?.Invoke(steps);
            foreach (LevelEditingSerialized.StepSolution step in steps)
                Build(step.namePrefab, step.startPosition, step.endPosition, step.reverse);
        }

        /// <summary>
        /// Rails carry an empty prefab name, which Build reads as a rail to draw.
        /// </summary>
        static LevelEditingSerialized.StepSolution Rail(float x0, float y0, float x1, float y1) =>
            new LevelEditingSerialized.StepSolution { startPosition = new Vector3(x0, y0, 0), endPosition = new Vector3(x1, y1, 0), namePrefab = "" };

        /// <summary>
        /// No end position is set, since Build places a piece from its start alone.
        /// </summary>
        static LevelEditingSerialized.StepSolution Piece(string name, float x, float y) =>
            new LevelEditingSerialized.StepSolution { startPosition = new Vector3(x, y, 0), namePrefab = name };

        static void Build(string piece, Vector3 start, Vector3 end, bool reverse = false)
        {
            StateGame game = Gui.stateGame;
            // An empty prefab name marks a rail.
            if (string.IsNullOrEmpty(piece))
            {
                game.pathBuilder.StartDraw(start, StateGame.validDrawArea, float.MaxValue);
                game.pathBuilder.StopDraw(end);
            }
            else
            {
                SpecialPiecePlacing placing = game.piecePlacing;
                // Both offsets are off so the piece's first point lands exactly on `start`. They
                // are turned back on for any placement made by touch later in the test.
                placing.enabledDeltaCenter = placing.enabledOffsetFirstPoint = false;
                placing.AddPieceToLevel((SerializableSpecialPiece)Resources.Load("SpecialPieces/" + piece, typeof(SerializableSpecialPiece)), start, reverse, StateGame.validDrawArea);
                placing.enabledDeltaCenter = placing.enabledOffsetFirstPoint = true;
            }
            Game.Run(2);
        }

        // Runs until the result is on screen (the End's delay, or the countdown after a loss); the vehicle's states on the way
        static List<string> RunToResult(int frames = 2400)
        {
            List<string> states = new List<string>();
            // Stops as soon as the result (state 2) shows. Each vehicle state is kept once, in the
            // order it was first seen.
            for (int i = 0; i < frames && State != 2; i++)
            {
                Game.Run(1);
                string state = Vehicle.GetCurrentState().GetType().Name;
                if (!states.Contains(state))
                    states.Add(state);
            }
            // Fails if the result didn't come within `frames`.
            Assert.Equal(2, State);
            return states;
        }

        // ---- Run the coaster

        [Fact]
        public void PlayRunsTheCoasterOverTheTrackThroughItsPiecesAndStopPutsItBack()
        {
            Play(6); // Start, a rail down, a Booster on the flat, a rail up to an End higher than the Start
            BuildSolution();
            Assert.Single(Paths);

            Press("Play", 1);
            Assert.True(Vehicle.gameObject.activeSelf);
            Assert.IsType<ConstrainedPhysicsVehicleState>(Vehicle.GetCurrentState());
            Assert.True(Gui.stopButton.activeSelf);
            Assert.False(Gui.startButton.activeSelf);
            Assert.False(Gui.stateGame.gridRender.enabled);

            // Down the rail onto the booster, which speeds it up on the flat
            RunUntil(() => Vehicle.transform.position.x > 13f);
            float onTheBooster = Vehicle.Speed();
            RunUntil(() => Vehicle.transform.position.x > 20f);
            // Between x 13 and x 20 the booster must raise the speed by more than 4.
            Assert.True(Vehicle.Speed() > onTheBooster + 4f, onTheBooster + " -> " + Vehicle.Speed());
            Assert.Equal(3, Level.StarsCollected());
            Assert.Contains("run: vehicle at", Game.Describe());
            Assert.Contains("stars 3/5", Game.Describe());

            // Stop: the coaster is put away, the stars are back, editing goes on
            Press("Stop");
            Assert.False(Vehicle.gameObject.activeSelf);
            Assert.Equal(0, Level.StarsCollected());
            // All five stars are back in the scene, not just the count reset.
            Assert.Equal(5, Object.FindObjectsOfType<CollectibleStar>().Length);
            Assert.True(Gui.startButton.activeSelf);
            Assert.True(Gui.stateGame.gridRender.enabled);
            Assert.DoesNotContain("run:", Game.Describe());

            // And runs again from the Start
            Press("Play", 1);
            Assert.True(Vehicle.transform.position.x < 3f);
        }

        // Each level is won by its own solution with all its stars; on the way its pieces act on the vehicle: the states
        // they put it in, the loop's top upside down, the parachute taken in the air, the 180° curves' turn back (under
        // the rail). A rail drawn too (from, to) in a jump's way doesn't catch the train: met crosswise it is passed by,
        // and a cart that lands on its start runs off it
        [Theory]
        [InlineData(13, "ConstrainedPhysicsVehicleState", "upside down")]  // a Loop
        [InlineData(16, "ConstrainedPhysicsVehicleState", "upside down, turned back")] // two 180° Curves, the second flipped
        [InlineData(9, "FreeFallVechicleState", "parachute")]              // a Trampoline's jump, carried far by a parachute
        [InlineData(12, "ConstantSpeedVehicleState", "")]                  // the Mechanical lift
        [InlineData(22, "VehicleGoTo", "")]                                // the VerticalDrop's platform
        [InlineData(15, "FreeFallVechicleState", "", 27f, 17f, 29f, 11f)]  // a BoosterRamp's jump, across a steep rail
        [InlineData(15, "FreeFallVechicleState", "", 47f, 9f, 43f, 9f)]    // a BoosterRamp's jump, onto a rail's start
        public void ALevelIsWonByItsOwnSolutionWithAllItsStars(int level, string pieceState, string seen, params float[] rail)
        {
            Play(level);
            // Four extra numbers add one rail from (rail[0], rail[1]) to (rail[2], rail[3]).
            BuildSolution(steps => { if (rail.Length > 0) steps.Add(Rail(rail[0], rail[1], rail[2], rail[3])); });
            Press("Play", 1);
            List<string> states = new List<string>(), sights = new List<string>();
            float furthest = 0f;
            for (int i = 0; i < 2400 && State != 2; i++)
            {
                Game.Run(1);
                states.Add(Vehicle.GetCurrentState().GetType().Name);
                Vector3 at = Vehicle.transform.position;
                furthest = Mathf.Max(furthest, at.x);
                if (Gui.stateGame.parachute.activeSelf)
                    sights.Add("parachute");
                // The vehicle's up vector points nearly straight down.
                if ((Vehicle.transform.rotation * Vector3.up).y < -0.9f)
                    sights.Add("upside down");
                // Being more than 7 behind the furthest x reached counts as turned back.
                if (at.x < furthest - 7f)
                    sights.Add("turned back");
            }

            Assert.Equal(2, State);
            Assert.Contains(pieceState, states);
            // Distinct keeps first-seen order, so the expected text also fixes the order in which
            // things were seen.
            Assert.Equal(seen, string.Join(", ", sights.Distinct()));
            Assert.Equal(Level.starsAvailable, Level.StarsCollected());
            Assert.True(Result.winButtons.activeSelf);
            Assert.Equal("PERFECT!", Result.titleText.text);
            Assert.Equal(level + 1, Player.maxLevelReached);
        }

        // ---- Lose

        [Fact]
        public void TooSlowInALoopLosesWithACountdownToACrash()
        {
            Play(13);
            // The loop straight after the Start: too slow to go over its top
            BuildSolution(steps => { steps.Clear(); steps.Add(Piece("Loop", 8, 12)); steps.Add(Rail(16, 12, 36, 0)); });
            Press("Play", 1);

            RunUntil(() => Gui.textMessageTxt.text != "");
            Assert.Equal("TOO SLOW!", Gui.textMessageTxt.text);
            Assert.Equal("TextMessageAppears", Gui.textMessageAnimator.lastPlayed);
            Assert.Contains("last message TOO SLOW!", Game.Describe());
            Assert.Equal(1, State);

            // The countdown's seconds as frames at 60 a second, plus 10 to spare.
            RunToResult(Mathf.CeilToInt(Gui.stateGame.timeToLevelLossPopup * 60) + 10);
            Assert.False(Result.winButtons.activeSelf);
            Assert.True(Result.loseButtons.activeSelf);
            Assert.Equal("CRASH!", Result.titleText.text);
            Assert.False(Result.scoreNumTxt.gameObject.activeSelf);
            Assert.Equal(13, Player.maxLevelReached);
            // Zero-based, so index 12 is level 13.
            Assert.Equal(0, Player.maxScoreInLevels[12]);
            Assert.Contains("result: lost, CRASH!", Game.Describe());
        }

        [Fact]
        public void RollingBackUphillLoses()
        {
            Play(1);
            BuildSolution(steps => { steps.Clear(); steps.Add(Rail(8, 8, 16, 6)); steps.Add(Rail(16, 6, 22, 12)); });
            Press("Play", 1);

            // Up the slope it stops, turns back: the vehicle is stopped there and the level lost
            RunUntil(() => Gui.textMessageTxt.text != "");
            Assert.Equal("TOO SLOW!", Gui.textMessageTxt.text);
            // A plain VehicleState means the vehicle is stopped.
            Assert.IsType<VehicleState>(Vehicle.GetCurrentState());
            Assert.True(Vehicle.transform.position.y > 8f);
            RunToResult(200);
            Assert.Equal("CRASH!", Result.titleText.text);

            // Tried again and quit to the map as the crash counts down, the quit's half-second fade-out ending in the
            // frame the countdown runs out: the crash's result, asked for while the map loads, is refused and the map comes
            Press("Retry", 40);
            Press("Play", 1);
            RunUntil(() => Vehicle.GetCurrentState().GetType() == typeof(VehicleState));
            // With a countdown of T seconds, this runs ceil((T − 0.5)·60) − 2 frames. That leaves
            // half a second, less two frames, for the quit's fade-out.
            Game.Run(Mathf.CeilToInt((Gui.stateGame.timeToLevelLossPopup - 0.5f) * 60) - 2);
            Press("Options", 0);
            Press("QuitToMap", 120);
            // State 3 is the world map, so the refused result never showed.
            Assert.Equal(3, State);
        }

        [Fact]
        public void TooFastIntoACurveDerailsShowsTooFastAndCrashes()
        {
            Play(26); // from (0, 41): a rail straight down into a 180° curve, over its 90 km/h
            BuildSolution(steps => { steps.Clear(); steps.Add(Rail(8, 39, 18, 4)); steps.Add(Piece("180° Curve", 18, 4)); });
            Press("Play", 1);

            RunUntil(() => Vehicle.GetCurrentState() is FreeFallVechicleState);
            Assert.Equal("TOO FAST!", Gui.textMessageTxt.text);
            Assert.True(Vehicle.transform.position.x > 20f); // at the curve's derail trigger, half way round
            RunToResult(600); // falls to the ground, crashes
            Assert.Equal("CRASH!", Result.titleText.text);
            Assert.True(Result.loseButtons.activeSelf);
        }

        // ---- Finish and result

        [Fact]
        public void ReachingTheEndWinsScoresRaisesTheProgressSavesAndContinuesToTheMap()
        {
            Play(1);
            // Drawn with a touch drag from the Start's end to the End's start, as the player does
            Press("DrawMode");
            Drag(new Vector2(8, 8), new Vector2(24, 0));
            // The drag spends 197 of the level's 230, leaving the 33 that the score grows by
            // below.
            Assert.Equal(197, Level.BudgetSpent(0));

            Press("Play", 1);
            List<string> states = RunToResult();
            Assert.Equal(new[] { "ConstrainedPhysicsVehicleState", "VehicleState" }, states); // stopped at the End
            Assert.Equal(5, Level.StarsCollected());
            Assert.True(Result.winButtons.activeSelf);
            Assert.Equal("PERFECT!", Result.titleText.text);
            Assert.Equal("LEVEL 1 COMPLETE!", Result.resultText.text);

            // Raised and saved before the bars drain into the score
            Assert.Equal(2, Player.maxLevelReached);
            Assert.Equal(5, Player.maxStarsCollectedInLevels[0]);
            // Saved at once, before the bars animate: 3500 for the stars plus 3500 × 263 / 230 ≈
            // 4002.2, which the score takes as 4003.
            Assert.Equal(7503, Player.maxScoreInLevels[0]);

            // Continue during the bars' animation hurries it; the score: 500 a star, 1000 for all of them, then that
            // again grown by the budget left, 33 of 230
            Press("Continue", 1);
            Assert.Equal(2, State);
            // The bars run at ten times speed until they finish.
            Assert.Equal(10f, Time.timeScale);
            RunUntil(() => Time.timeScale == 1f, 120);
            Assert.Equal((3500 + 4003).ToString(), Result.scoreNumTxt.text);
            Assert.Equal("RecordAppears", Result.newRecordAnim.lastPlayed);
            Assert.Contains("result: won, PERFECT! LEVEL 1 COMPLETE!, score 7503, best 7503", Game.Describe());

            // To the world map, where level 2 unlocks
            Press("Continue", 90);
            Assert.Equal(3, State);
            RunUntil(() => GameObject.Find("Level_02")?.GetComponent<Animator>().lastPlayed == "LevelButtonUnlock", 120);
            Assert.Contains("world map: levels 1-2 playable", Game.Describe());

            // A second start reads the progress back
            Restart();
            Press("Play", 120);
            Assert.Equal(2, Player.maxLevelReached);
            Assert.Equal(7503, Player.GetTotalScore());
            Assert.Contains("world map: levels 1-2 playable", Game.Describe());
        }

        [Fact]
        public void ARailTooShortFallsShortOfTheEndAndFails()
        {
            Play(1);
            // The rail ends at (19, 2), short of the End, so the cart leaves the rail's end.
            BuildSolution(steps => steps[0].endPosition = new Vector3(19, 2, 0));
            Press("Play", 1);

            List<string> states = RunToResult();
            Assert.Contains("FreeFallVechicleState", states); // off the rail's end, onto the ground
            Assert.True(Result.loseButtons.activeSelf);
            Assert.Equal("CRASH!", Result.titleText.text);
            Assert.Contains("Jingle_Lose", OneShots);
            Assert.True(Result.gifContainer.activeSelf); // the ride's GIF
            Assert.Equal(1, Player.maxLevelReached);
            Assert.Equal(0, Player.maxScoreInLevels[0]);
        }

        // Whether the level is won and what it scores, with the stars the track's shape collects: the 3 needed, or too
        // few (the coaster reaches the End, but the level is not passed); all of them (PERFECT!) is ReachingTheEndWins...
        // Played after a Retry from a perfect run of the level's own solution, whose best is kept
        [Theory]
        [InlineData(16, 7, 3, "YOU DID IT!", 3164)]   // 1500, grown by 25 of 230 left
        [InlineData(14, 1, 1, "SO CLOSE!", 0)]
        public void TheResultWinsWithEnoughStarsAndScoresThemWithTheBudgetLeft(int bendX, int bendY, int stars, string title, int score)
        {
            Play(1);
            BuildSolution();
            Press("Play", 1);
            RunToResult();
            Game.Run(300);

            // Retry: back to the same track, the run put away
            Press("Retry", 60);
            Assert.Equal(1, State);
            Assert.False(Vehicle.gameObject.activeSelf);
            Assert.Single(Paths);
            // Retry restores the stars collected in the run.
            Assert.Equal(0, Level.StarsCollected());

            // Undo removes the solution's rail, so the bent track built below is the only one.
            Press("Undo");
            BuildSolution(steps => { steps.Clear(); steps.Add(Rail(8, 8, bendX, bendY)); steps.Add(Rail(bendX, bendY, 24, 0)); });
            Press("Play", 1);
            RunToResult();
            Game.Run(300); // the bars drain into the score

            Assert.Equal(stars, Level.StarsCollected());
            Assert.Equal(title, Result.titleText.text);
            // The win buttons show only when the stars reach the level's required count.
            Assert.Equal(stars >= Level.starsRequired, Result.winButtons.activeSelf);
            Assert.Equal(score.ToString(), Result.scoreNumTxt.text);
            // A worse run keeps the best score and stars from the perfect run.
            Assert.Equal(7503, Player.maxScoreInLevels[0]);
            Assert.Equal(5, Player.maxStarsCollectedInLevels[0]);
        }

        [Fact]
        public void WinningTheLastLevelOfAContinentUnlocksTheNextOnTheMap()
        {
            Play(10);
            BuildSolution();
            Press("Play", 1);
            RunToResult();
            Assert.True(Result.winButtons.activeSelf);
            Assert.Equal(11, Player.maxLevelReached);
            // Level 10 is the last of continent 0, so winning it reaches continent 1.
            Assert.Equal(1, Player.maxContinentReached);

            Game.Run(300);
            Press("Continue", 90);
            // The map unlocks North America, then, at the end of its clip, its first level
            RunUntil(() => GameObject.Find("Continent_1")?.GetComponent<Animator>().lastPlayed == "MapBlockUnlock", 120);
            Assert.Equal(1, Player.maxContinentUnlocked);
            Assert.Contains("Unlock_Continent", OneShots);
            // The level's unlock waits until the continent's clip has ended.
            Assert.NotEqual("LevelButtonUnlock", GameObject.Find("Level_11").GetComponent<Animator>().lastPlayed);
            RunUntil(() => GameObject.Find("Level_11").GetComponent<Animator>().lastPlayed == "LevelButtonUnlock", 120);
        }
    }
}
