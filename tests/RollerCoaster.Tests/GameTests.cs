using System.Collections.Generic;
using System.Linq;
using Rollercoaster;
using RollerCoaster.Host;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    // Playing a level, part 1: load it, draw rails, place special pieces, edit the track, move the camera
    public class GameTests : GameTest
    {
        /// <summary>
        /// A new list for every test, since xUnit makes a new instance each time.
        /// </summary>
        readonly List<DrawFailEventArgs.FailType> fails = new List<DrawFailEventArgs.FailType>();

        static PathBuilder Builder => UnityEngine.Object.FindObjectOfType<PathBuilder>();

        // Plays the level with that progress (GameTest.Play), its draw failures recorded in fails
        void Edit(int level, int reached, int played)
        {
            Play(level, reached, played);
            // Subscribed after the load, so only failures from the test's own draws are recorded.
            Builder.PathFail += (sender, e) => fails.Add(e.failType);
        }

        // ---- Load a level

        [Fact]
        public void LoadingALevelPlacesItsStarsStationsGridPaletteEnvironmentAndHint()
        {
            // Level 3 with 3 reached is announced below; with 8 reached,
            // AReplayedLevelAnnouncesNothingAndItsPaletteHoldsAllThePiecesReached gets no popup.
            Play(3, reached: 3, played: 3);

            // State 1 is the level being played; 3 is the map, as
            // EachContinentLoadsItsOwnEnvironment checks.
            Assert.Equal(1, State);
            Assert.Equal(3, Level.idx);
            // The stars, in front of the track while editing, and the two stations, each its own path
            CollectibleStar[] stars = UnityEngine.Object.FindObjectsOfType<CollectibleStar>();
            Assert.Equal(5, stars.Length);
            Assert.Equal(5, Level.starsAvailable);
            // Vector3's == allows a difference of 1e-5, so this float position matches; z -0.5
            // puts the star in front of the track at z 0.
            Assert.Contains(stars, s => s.transform.position == new Vector3(10.88f, 3.88f, -0.5f));
            Assert.Equal(new[] { "Start", "End" }, Pieces);
            Assert.Equal(2, Paths.Count);
            // Assert.Equal compares with Equals, which is exact on each component, unlike the ==
            // used in the predicates.
            Assert.Equal(Level.startPosition, Paths[0].FirstPosition(0));
            Assert.Equal(Level.endPosition, Paths[1].FirstPosition(0));
            Assert.Equal(0, Spent);
            // The grid and the area to draw in: from before the start to past the end, from the level's floor to
            // above its highest object
            Assert.Equal(new Rect(-1f, -5f, 33f, 6f + 15f + 5f), StateGame.validDrawArea);
            // The palette holds the pieces unlocked up to the level reached; the one unlocked here is announced
            Assert.Equal(new[] { "Loop" }, Gui.piecesPanel.GetComponentsInChildren<RCElementViewItem>().Select(i => i.name));
            Assert.True(UnlockPopupGui.IsOpen());
            Assert.Contains("LOOP", UnlockPopupGui.instance.txt.text);
            // The environment of the continent, laid along the level, with its settings and music
            Europa europe = UnityEngine.Object.FindObjectOfType<Europa>();
            Assert.NotNull(europe);
            Assert.True(europe.transform.FindChild("CONTAINER").childCount > 0);
            Assert.Equal("Skybox_Europa", RenderSettings.skybox.name);
            // The hint: one mesh of the solution's rails, built before the solution made way for the player
            Mesh hint = GameObject.Find("HintGeometry").GetComponent<MeshFilter>().mesh;
            Assert.True(hint.vertices.Length > 0);
            Assert.Equal(2, hint.subMeshCount);

            Press("ClosePopup");
            Assert.False(UnlockPopupGui.IsOpen());
        }

        [Fact]
        public void AReplayedLevelAnnouncesNothingAndItsPaletteHoldsAllThePiecesReached()
        {
            Play(3, reached: 8, played: 8);

            Assert.False(UnlockPopupGui.IsOpen());
            Assert.Equal(new[] { "Loop", "180° Curve", "Booster", "Trampoline" },
                Gui.piecesPanel.GetComponentsInChildren<RCElementViewItem>().Select(i => i.name));
        }

        [Fact]
        public void EachContinentLoadsItsOwnEnvironment()
        {
            Play(1, reached: 35, played: 35);
            Assert.Equal("Europa", UnityEngine.Object.FindObjectOfType<Environment>().GetType().Name);
            // Because reached is 35, Map unlocks the continents of all these levels; each pass
            // goes back to the map and loads the next level.
            foreach ((int level, string environment) in new[] { (11, "NordArmerica"), (21, "SudAmerica"), (26, "Africa"), (31, "Asia") })
            {
                Press("Options");
                Press("QuitToMap", 120);
                Assert.Equal(3, State);
                Assert.Null(UnityEngine.Object.FindObjectOfType<Environment>()); // gone with the game scene
                Load(level);
                Assert.Equal(environment, UnityEngine.Object.FindObjectOfType<Environment>().GetType().Name);
                Assert.Equal("Skybox_" + environment, RenderSettings.skybox.name);
                Assert.Equal(level, Level.idx);
                Game.Run(300); // past the flyover of the long levels, which holds the input
            }
        }

        // ---- Draw a rail

        [Fact]
        public void ADragFromAStationDrawsARailAndSpendsItsCost()
        {
            Edit(1, reached: 1, played: 1);
            Assert.False(Gui.piecesPanel.activeSelf); // the first two levels have no palette

            Press("DrawMode");
            // (8, 8) is where level 1's Start station track ends, as
            // ADrawThatBreaksARuleFailsAndSpendsNothing checks.
            Drag(new Vector2(8, 8), new Vector2(16, 4), new Vector2(24, 0));

            // From the Start station's end to the End station's: one track from station to station
            Assert.Single(Paths);
            Assert.Equal(new Vector3(0, 10, 0), Paths[0].FirstPosition(0));
            Assert.Equal(new Vector3(32, 0, 0), Paths[0].LastPosition(0));
            // 10 a unit of the new part, from where the join with the station smoothed it, (6.2, 8.4), to (24, 0)
            Assert.Equal(197, Spent);
            Assert.Empty(fails);
            // 230 is level 1's budget.
            Assert.Contains("budget " + Spent + " spent, " + (230 - Spent) + " left of 230", Game.Describe());
        }

        [Fact]
        public void ARailDrawnAnywhereStartsANewPathAndOneFromItsEndsExtendsIt()
        {
            Edit(1, reached: 1, played: 1);

            Press("DrawMode");
            // This rail touches neither station, so it starts a third path: 6 units long at 10 a
            // unit costs 60.
            Drag(new Vector2(12, 2), new Vector2(18, 2));
            Assert.Equal(3, Paths.Count);
            Assert.Equal(60, Spent);

            // A touch at a rail's end draws from it without the draw mode: after its end, then before its start
            Drag(new Vector2(18, 2), new Vector2(22, 4));
            Assert.Equal(3, Paths.Count);
            // Paths[2] is the new rail, after the two stations' paths.
            Assert.Equal(new Vector3(22, 4, 0), Paths[2].LastPosition(0));
            int afterAppend = Spent;
            Assert.True(afterAppend > 60);
            Drag(new Vector2(12, 2), new Vector2(10, 5));
            Assert.Equal(new Vector3(10, 5, 0), Paths[2].FirstPosition(0));
            Assert.True(Spent > afterAppend);
            Assert.Empty(fails);
        }

        // Each rule a draw can break: it fails with its type, draws nothing and spends nothing
        [Theory]
        [InlineData(DrawFailEventArgs.FailType.BINARIO_VERTICALE, 8f, 8f, 9f, 1f)]        // steeper than 75°
        [InlineData(DrawFailEventArgs.FailType.SOTTOTERRA, 8f, 8f, 20f, -7f)]             // under the level's floor
        [InlineData(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI, 8f, 8f, 2f, 6f)]        // doubling back on the station
        public void ADrawThatBreaksARuleFailsAndSpendsNothing(DrawFailEventArgs.FailType type, float x0, float y0, float x1, float y1)
        {
            // Each case is one segment from (8, 8); (9, 1) drops 7 for 1 across, about 82°.
            Edit(1, reached: 1, played: 1);

            Press("DrawMode");
            Drag(new Vector2(x0, y0), new Vector2(x1, y1));

            Assert.Equal(new[] { type }, fails);
            Assert.Equal(2, Paths.Count);
            // The Start station's path still ends where it did.
            Assert.Equal(new Vector3(8, 8, 0), Paths[0].LastPosition(0));
            Assert.Equal(0, Spent);
        }

        [Fact]
        public void ARailCannotCrossAnotherNorChangeDirectionWhereItJoins()
        {
            Edit(1, reached: 1, played: 1);
            Press("DrawMode");
            // The straight Start-End line from (8, 8) to (24, 0) passes (16, 4), which lies on
            // this rail from (15, 3) to (17, 5).
            Drag(new Vector2(15, 3), new Vector2(17, 5));
            int spent = Spent;

            // Start to End, across the rail just drawn
            Press("DrawMode");
            Drag(new Vector2(8, 8), new Vector2(24, 0));
            Assert.Equal(new[] { DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE }, fails);
            Assert.Equal(spent, Spent);
            Assert.Equal(3, Paths.Count);

            // A steep rail, then from its end on down to the left: the track would turn back
            fails.Clear();
            Press("DrawMode");
            Drag(new Vector2(20, 10), new Vector2(23, 2));
            spent = Spent;
            // The first rail runs right and down; this one goes back to the left.
            Drag(new Vector2(23, 2), new Vector2(17, -2));
            Assert.Equal(new[] { DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE }, fails);
            Assert.Equal(spent, Spent);
        }

        [Fact]
        public void ARailPastTheBudgetIsRefused()
        {
            Edit(1, reached: 1, played: 1);

            Press("DrawMode");
            Drag(new Vector2(8, 8), new Vector2(31, -4)); // about 26 units: 260 of a 230 budget

            Assert.Equal(2, Paths.Count);
            Assert.Equal(0, Spent);
            Assert.Empty(fails);
            // The draw is refused without a failure event: fails stays empty and the budget bar's
            // animator plays instead.
            Assert.Equal("BudgetInsufficient", Gui.budgetBarAnimator.lastPlayed);
        }

        // ---- Place a special piece

        [Fact]
        public void APieceDraggedOutOfThePaletteSnapsJoinsARailEndAndSpendsItsCost()
        {
            Edit(3, reached: 4, played: 4);

            // Its centre follows the touch on the grid: centred at (12, 7), the loop starts at the Start's end (8, 4)
            DragPiece("Loop", 12.2f, 6.9f);

            Assert.Equal(new[] { "Start", "End", "Loop" }, Pieces);
            // Child 2 is the third, after the two stations; its position is the loop's start, (8,
            // 4), not its centre.
            Assert.Equal(new Vector3(8, 4, 0), Level.prefabContainer.transform.GetChild(2).position);
            Assert.Equal(2, Paths.Count); // joined to the Start station's path
            // The Loop spans 8 across, from (8, 4) to (16, 4), and its end is now the end of the
            // Start's path.
            Assert.Equal(new Vector3(16, 4, 0), Paths[0].LastPosition(0));
            Assert.Equal(150, Spent);
            Assert.Empty(fails);
        }

        [Fact]
        public void APieceOverlappingAnotherOrLeavingTheLevelIsRefused()
        {
            Edit(3, reached: 4, played: 4);
            DragPiece("180° Curve", 14, 10);
            // The 180° Curve costs 100.
            Assert.Equal(100, Spent);
            int paths = Paths.Count;

            // Centred 2 to the right of the first curve, so it overlaps it.
            DragPiece("180° Curve", 16, 10); // over the first
            Assert.Equal(new[] { DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE }, fails);
            // Above level 3's draw area, which ends at y 21 (-5 plus a height of 26, per the first
            // test).
            DragPiece("180° Curve", 14, 22); // above the level's top
            // Only the first failure's type is checked.
            Assert.Equal(2, fails.Count);

            Game.Run(1);
            Assert.Equal(new[] { "Start", "End", "180° Curve" }, Pieces);
            Assert.Equal(paths, Paths.Count);
            Assert.Equal(100, Spent);
        }

        [Fact]
        public void APieceThatCostsMoreThanIsLeftOrIsStillLockedCannotBePlaced()
        {
            // Play is used, not Edit, so no failures are recorded here.
            Play(3, reached: 4, played: 4);
            DragPiece("Loop", 12, 7);
            // Level 3's budget is 210: spending 150 on the Loop leaves 60, less than the Curve's
            // 100.
            Assert.Equal(60, Level.budget - Spent);
            Assert.False(Item("180° Curve").affordable); // 100

            DragPiece("180° Curve", 20, 12);
            Assert.Equal(new[] { "Start", "End", "Loop" }, Pieces);
            Assert.Equal(150, Spent);
            Assert.Equal("BudgetInsufficient", Gui.budgetBarAnimator.lastPlayed);
            // The Booster unlocks at level 6: not in the palette
            Assert.DoesNotContain(Gui.piecesPanel.GetComponentsInChildren<RCElementViewItem>(), i => i.name == "Booster");
        }

        // ---- Edit the track

        [Fact]
        public void ATapFlipsAPieceAndALongPressMovesIt()
        {
            Play(3, reached: 4, played: 4);
            DragPiece("Loop", 16, 8); // on its own: from (12, 5) to (20, 5)
            Assert.Contains(Paths, p => p.FirstPosition(0) == new Vector3(12, 5, 0) && p.LastPosition(0) == new Vector3(20, 5, 0));
            Assert.DoesNotContain("flipped", Game.Describe());

            // A tap on the piece: taken away (its cost back) and put back mirrored in its place (its cost again)
            Tap(Screen(16, 8), 2);
            // A flipped piece's reported position is its new start, which is the old end (20, 5).
            Assert.Contains("piece Loop at (20.0, 5.0, 0.0) flipped", Game.Describe());
            Assert.Contains(Paths, p => p.FirstPosition(0) == new Vector3(20, 5, 0) && p.LastPosition(0) == new Vector3(12, 5, 0));
            // The piece is taken away and put back: 150 refunded and 150 spent again, so the total
            // is unchanged.
            Assert.Equal(150, Spent);
            Assert.Equal(3, Paths.Count);

            // A long press picks it up; it follows the touch and is put down where the touch ends
            Mouse(Screen(16, 8), true, 45);
            // After 45 frames held in place the piece is picked up, and its cost comes back while
            // it is held.
            Assert.Equal(0, Spent);
            Mouse(Screen(18, 9), true);
            Mouse(Screen(20, 10), true);
            Mouse(Screen(20, 10), false, 2);
            Assert.Equal(150, Spent);
            Assert.Equal(3, Paths.Count);
            // Moved by the touch's (4, 2), from (16, 8) to (20, 10): its ends (20, 5) and (12, 5)
            // go to (24, 7) and (16, 7).
            Assert.Contains(Paths, p => p.FirstPosition(0) == new Vector3(24, 7, 0) && p.LastPosition(0) == new Vector3(16, 7, 0));
        }

        [Fact]
        public void DeleteUndoAndRestartRefundWhatTheyRemove()
        {
            Play(3, reached: 4, played: 4);
            Press("DrawMode");
            // From the Start's end at (8, 4) to the End's start at (24, 0), so the two stations
            // join into one path.
            Drag(new Vector2(8, 4), new Vector2(16, 2), new Vector2(24, 0));
            Assert.Single(Paths);
            Assert.True(Spent > 0);

            // Delete mode, then a tap on the rail: the stations come apart again
            Press("Delete");
            Tap(Screen(16, 2), 2);
            Assert.Equal(0, Spent);
            Assert.Equal(2, Paths.Count);
            // The End station's path starts at (24, 0) again.
            Assert.Equal(new Vector3(24, 0, 0), Paths[1].FirstPosition(0));

            // Undo takes back the last change
            DragPiece("180° Curve", 14, 10);
            Press("DrawMode");
            Drag(new Vector2(8, 4), new Vector2(12, 2));
            int rail = Spent - 100;
            Assert.True(rail > 0);
            Press("Undo");
            // Only the rail is undone; the Curve's 100 stays spent.
            Assert.Equal(100, Spent);
            Assert.Equal(new Vector3(8, 4, 0), Paths[0].LastPosition(0));

            // Restarting the level (from the options) leaves only the stations
            Press("Options");
            Press("ResetLevel");
            Assert.Equal(0, Spent);
            Assert.Equal(new[] { "Start", "End" }, Pieces);
            Assert.Equal(2, Paths.Count);
            // All 210 are back, enough for the Loop's 150.
            Assert.True(Item("Loop").affordable);

            // and a rail drawn towards the Start still joins on after its track
            Press("DrawMode");
            Drag(new Vector2(20, 2), new Vector2(16, 2));
            Drag(new Vector2(16, 2), new Vector2(8, 4));
            // Although drawn towards the Start, the joined path still runs from the Start
            // station's first point (0, 6) to (20, 2).
            Assert.Contains(Paths, p => p.FirstPosition(0) == new Vector3(0, 6, 0) && p.LastPosition(0) == new Vector3(20, 2, 0));
        }

        // ---- Camera

        [Fact]
        public void PanAndPinchZoomStayWithinTheCameraLimits()
        {
            Play(1, reached: 1, played: 1);
            CameraController camera = Gui.stateGame.cameraController;
            Transform cam = camera.transform;
            // z is the zoom: limitZoomOUT is its lower bound and limitZoomIN its upper, as the
            // InRange check in ALongLevelOpensWithAFlyoverToTheEndAndBack shows.
            Assert.Equal(camera.limitZoomOUT, cam.position.z); // as far out as the level's width allows

            // Two fingers apart: in, up to the limit
            Touches(new Vector2(600, 360), new Vector2(680, 360), TouchPhase.Began);
            // The fingers start 80 pixels apart and each frame spreads them 40 more, so after 20
            // frames they are 880 apart, at 200 and 1080.
            for (int i = 1; i <= 20; i++)
                Touches(new Vector2(600 - 20 * i, 360), new Vector2(680 + 20 * i, 360), TouchPhase.Moved);
            Touches(new Vector2(200, 360), new Vector2(1080, 360), TouchPhase.Ended);
            // Lifts both fingers before the one-finger drags.
            Input.SetTouches();
            Game.Run(1);
            Assert.Equal(camera.limitZoomIN, cam.position.z);

            // One finger dragged down to the left a long way, twice: the camera goes up to the right, as far as its
            // limits allow
            for (int drag = 0; drag < 2; drag++)
            {
                Mouse(new Vector3(1000, 600, 0), true);
                // Each drag goes 900 left and 600 down in 10 steps and is lifted at (100, 0).
                for (int i = 1; i <= 10; i++)
                    Mouse(new Vector3(1000 - 90 * i, 600 - 60 * i, 0), true);
                Mouse(new Vector3(100, 0, 0), false);
            }
            // The .y of LimitX and LimitY is the bound reached moving right and up; the comparison
            // is to 3 decimal places.
            Assert.Equal(camera.LimitX(cam.position).y, cam.position.x, 3);
            Assert.Equal(camera.LimitY(cam.position).y, cam.position.y, 3);
            // The level's right limit, 29, less half the view's width; 15 above its highest object, less half its height
            Assert.Equal(18.74, cam.position.x, 2);
            // So half the view is 29 - 18.74 = 10.26 units wide at this zoom.
            Assert.Equal(19.23, cam.position.y, 2);
        }

        [Fact]
        public void ALongLevelOpensWithAFlyoverToTheEndAndBack()
        {
            Play(26, reached: 26, played: 26); // 60 long, from (0, 41) to (60, 0)
            CameraController camera = Gui.stateGame.cameraController;
            Transform cam = camera.transform;
            Assert.True(camera.IsAnimationRunning);
            Assert.True(INPUT.LOCK_INPUT); // no touches while it flies
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Africa>());

            // Out 20 further, down to the end as far as the limits let it, back up to the start and in on it
            float furthestOut = 0f, lowest = float.MaxValue;
            // At most 600 frames; furthestOut starts at 0, above any z seen here, since the
            // editing camera sits at -15.
            for (int i = 0; i < 600 && camera.IsAnimationRunning; i++)
            {
                Game.Run(1);
                furthestOut = Mathf.Min(furthestOut, cam.position.z);
                lowest = Mathf.Min(lowest, cam.position.y);
                Assert.InRange(cam.position.z, camera.limitZoomOUT, camera.limitZoomIN);
            }
            Assert.False(camera.IsAnimationRunning);
            Assert.False(INPUT.LOCK_INPUT);
            // -35 is 20 further out than the editing camera.
            Assert.Equal(-15f - 20f, furthestOut, 3); // from the editing camera's -15
            Assert.True(lowest < 8f);
            Assert.Equal(camera.limitZoomIN, cam.position.z);
            // 41 is the Start's height.
            Assert.Equal(41f, cam.position.y, 3);
            // The .x of LimitX is the left bound, so the flyover ends back at the start.
            Assert.Equal(camera.LimitX(cam.position).x, cam.position.x, 3);
        }

        [Fact]
        public void AShortLevelHasNoFlyover()
        {
            Play(25, reached: 25, played: 25); // 44 long
            // A level 44 long has no flyover, while the 60-long level 26 has one.
            Assert.False(Gui.stateGame.cameraController.IsAnimationRunning);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SudAmerica>());
        }
    }
}
