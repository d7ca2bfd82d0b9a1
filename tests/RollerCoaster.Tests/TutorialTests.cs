using Rollercoaster;
using RollerCoaster.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RollerCoaster.Tests
{
    // In a level: the options (pause, restart, quit to the map), the tutorials of levels 1-5 and the budget tip,
    // the music and the cart's sounds
    public class TutorialTests : GameTest
    {
        static TutorialPointer Pointer => Tutorial.pointerObject;
        /// <summary>
        /// Off while a tutorial step takes the input itself, so UI buttons get no presses
        /// meanwhile.
        /// </summary>
        static bool EventSystemOn => Object.FindObjectOfType<EventSystem>().enabled;

        static Vector3 Position(string name) => GameObject.Find(name).transform.position;

        /// <summary>
        /// World position to screen pixels, to aim touches at objects in the level.
        /// </summary>
        static Vector3 Screen(string worldObject) => Camera.main.WorldToScreenPoint(Position(worldObject));

        static void AssertNear(Vector3 expected, Vector3 actual, float pixels = 1f)
        {
            // Compares x and y only. The z of a screen point is depth and is ignored.
            Assert.True(((Vector2)expected - (Vector2)actual).magnitude <= pixels, "expected " + expected + ", was " + actual);
        }

        // Draws the level 1 rail from the Start station's end to the End station's
        static void DrawStartToEnd()
        {
            // Two paths before, Start and End, joined into one by a rail drawn between them.
            Press("DrawMode");
            Drag(new Vector2(8, 8), new Vector2(16, 4), new Vector2(24, 0));
            Assert.Single(Paths);
        }

        // ---- Options in game

        [Fact]
        public void TheOptionsPauseTheRunAndItsSoundUntilClosed()
        {
            Play(1, reached: 1, played: 1);
            DrawStartToEnd();
            Press("Play", 30);
            // Found while the cart runs, so its state can be checked again after the pause.
            AudioSource run = Assert.Single(Sfx, s => s.clip != null && s.clip.name == "Cart_Run" && s.isPlaying);

            Press("Options", 1);
            Vector3 at = Vehicle.transform.position;
            Game.Run(30);
            Assert.True(OptionsGUI.OPEN);
            Assert.Equal("Open", Gui.options.anim.lastPlayed);
            // A zero time scale halts the cart. The sound sources are disabled, not muted.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(at, Vehicle.transform.position); // the cart stands still
            Assert.All(Sfx, s => Assert.False(s.enabled));
            Assert.True(Music.isPlaying); // the music goes on

            Press("CloseOptions", 10);
            Assert.False(OptionsGUI.OPEN);
            Assert.Equal("Close", Gui.options.anim.lastPlayed);
            Assert.Equal(1f, Time.timeScale);
            Assert.All(Sfx, s => Assert.True(s.enabled));
            Assert.True(run.isPlaying);
            Assert.True(Vehicle.transform.position.x > at.x);
        }

        [Fact]
        public void RestartingTheLevelFromTheOptionsStopsTheRunAndResumesTime()
        {
            Play(1, reached: 1, played: 1);
            DrawStartToEnd();
            Press("Play", 30);
            Assert.True(Vehicle.gameObject.activeSelf);

            Press("Options");
            // The reset restores the time scale the options had set to 0.
            Press("ResetLevel");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(OptionsGUI.OPEN);
            Assert.False(Vehicle.gameObject.activeSelf);
            Assert.True(Gui.startButton.activeSelf);
            Assert.False(Gui.stopButton.activeSelf);
            // The drawn rail is gone: Start and End are separate paths again, and nothing is
            // spent.
            Assert.Equal(2, Paths.Count);
            Assert.Equal(0, Spent);
        }

        // Quitting mid-tutorial (level 4's leaves the options in reach once its camera move is over): back to the map
        // and its music, the tutorial's drag filter gone with it; the level, played now, has no tutorial next time
        [Fact]
        public void QuitToMapEndsTheTutorialAndFadesBackToTheMenuMusic()
        {
            Play(4, reached: 4, played: 3);
            Press("ClosePopup", 60); // the camera takes in the whole level
            PastTheFlyover();
            Assert.True(TutorialSystem.IsTutorialOpen());
            Assert.Equal("music_europe", Music.clip.name);

            Press("Options");
            // Quitting restores the time scale and ends the tutorial at once, before the fade.
            Press("QuitToMap", 1);
            Assert.True(States.IsTransitioning);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Game.Run(20); // fading out
            // The old clip is still fading out, not yet replaced.
            Assert.Equal("music_europe", Music.clip.name);
            Assert.True(Music.volume < 1f);
            Game.Run(60);
            Assert.Equal(3, State);
            Assert.Equal("music_main_menu", Music.clip.name);
            Assert.Equal(1f, Music.volume);
            // The level's remaining tutorial steps are removed.
            Assert.Empty(Tutorial.GetComponents<TutorialStep>());

            // Level 4 now counts as played, so reloading it starts no tutorial.
            Load(4);
            Game.Run(60);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Empty(Tutorial.GetComponents<TutorialStep>());
        }

        // ---- Tutorials

        [Fact]
        public void Level1TutorialGuidesADrawFromStartToEndThenToTheRun()
        {
            Play(1, reached: 1, played: 0);
            Game.Run(60); // the camera takes in the whole level

            // Tap the draw mode: the pointer taps it, the vignette leaves only it
            Assert.True(TutorialSystem.IsTutorialOpen());
            Assert.Equal("Tap", Pointer.animator.lastPlayed);
            Assert.Equal(Position("DrawMode"), Pointer.transform.position);
            Assert.True(Tutorial.darkVignette.IsVisible());
            // The vignette's click zone sits on the button, so only that button takes the tap.
            Assert.Equal((Vector2)Position("DrawMode"), Tutorial.darkVignette._click_zone.anchoredPosition);
            Press("DrawMode", 16);

            // Draw from the Start's end to the End: the pointer drags there; only that drag gets through
            Vector3 from = Screen(8, 8), to = Screen(24, 0);
            // The pointer is read in screen pixels here, unlike the world positions of the tap
            // steps.
            Assert.Equal("Drag", Pointer.animator.lastPlayed);
            AssertNear(from, Pointer.transform.position);
            Assert.False(Tutorial.darkVignette.IsVisible());
            Assert.False(EventSystemOn);
            // A drag away from the pointer's path is filtered out: still two paths.
            DragOnScreen(Screen(16, -3), Screen(20, -3)); // elsewhere: filtered out
            Assert.Equal(2, Paths.Count);
            // The ends lie tens of pixels off the pointer's path, yet the rail is accepted and
            // joins the stations.
            DragOnScreen(from + new Vector3(40f, -30f, 0f), Screen(16, 4), to + new Vector3(-50f, 40f, 0f));
            Assert.Single(Paths);
            Assert.Equal(197, Spent);

            // Then run it
            Game.Run(2);
            // Two frames after the drag, the EventSystem is back on for the Play step.
            Assert.True(EventSystemOn);
            Assert.Equal("Tap", Pointer.animator.lastPlayed);
            Assert.Equal(Position("Play"), Pointer.transform.position);
            Assert.Equal((Vector2)Position("Play"), Tutorial.darkVignette._click_zone.anchoredPosition);
            Press("Play", 1);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Equal("Hide", Pointer.animator.lastPlayed);
            Assert.True(Vehicle.gameObject.activeSelf);
            // Only the budget tip waits, for a shortfall
            Assert.Equal(TutorialStartCondition.INSUFFICIENT_BUDGET, Assert.Single(Tutorial.GetComponents<TutorialStep>()).startCondition);
        }

        [Fact]
        public void Level2TutorialAsksForAPinchThenADragAround()
        {
            Play(2, reached: 2, played: 1);
            Game.Run(10);
            Transform cam = Camera.main.transform;
            Assert.Equal("Pinch", Pointer.animator.lastPlayed);
            Assert.Equal(new Vector3(640, 360, 0), Pointer.transform.position);
            Assert.Equal("PINCH WITH TWO FINGERS TO ZOOM IN AND OUT.", Tutorial.tutorialText.text);
            Assert.False(EventSystemOn);

            // A pan is not a zoom
            float z = cam.position.z;
            // A one-finger drag pans. The step stays on Pinch.
            DragOnScreen(new Vector3(700, 400, 0f), new Vector3(600, 350, 0f), new Vector3(500, 300, 0f));
            Assert.Equal("Pinch", Pointer.animator.lastPlayed);

            // Two fingers apart zoom in: the next step, once no finger has touched for a second
            Touches(new Vector2(600, 360), new Vector2(680, 360), TouchPhase.Began);
            // The fingers start 80 px apart and each move widens the gap by 40, ending at 880 px.
            // SetTouches with no touches then lifts both fingers.
            for (int i = 1; i <= 20; i++)
                Touches(new Vector2(600 - 20 * i, 360), new Vector2(680 + 20 * i, 360), TouchPhase.Moved);
            Touches(new Vector2(200, 360), new Vector2(1080, 360), TouchPhase.Ended);
            Input.SetTouches();
            Assert.True(cam.position.z - z > 2.5f);
            // The step hides after 30 frames, and the next one shows about a second after the last
            // touch.
            Game.Run(30);
            Assert.Equal("Hide", Pointer.animator.lastPlayed);
            Game.Run(35);
            Assert.Equal("DragAround", Pointer.animator.lastPlayed);
            Assert.Equal("DRAG WITH ONE FINGER TO MOVE AROUND THE LEVEL.", Tutorial.tutorialText.text);

            // A touch ends it, after a second
            Tap(new Vector3(640, 360, 0f));
            // A tap before a second has passed is ignored.
            Assert.True(TutorialSystem.IsTutorialOpen());
            Game.Run(60);
            Tap(new Vector3(640, 360, 0f));
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.True(EventSystemOn);
            Assert.Equal("TextBoxClose", Tutorial.popupBoxAnimator.lastPlayed);
        }

        [Fact]
        public void Level3TutorialDragsTheLoopOutOfThePaletteOntoItsMark()
        {
            Play(3, reached: 3, played: 2);
            Game.Run(60);
            // The tutorial waits until the popup is closed.
            Assert.False(TutorialSystem.IsTutorialOpen()); // not over the popup that announces the loop
            Press("ClosePopup", 90); // a second's look at the level

            Vector3 loop = Position("Loop"), target = Screen("TutorialTarget01");
            Assert.Equal("Drag", Pointer.animator.lastPlayed);
            Assert.Equal(loop, Pointer.transform.position);
            Assert.False(EventSystemOn);

            // Dragged out and let go short of the mark, it is held on; let go near it, it lands on it
            Mouse(loop + new Vector3(10f, 10f, 0f), true);
            // Let go 200 px left of the mark, the piece is held on and the step stays open.
            Mouse(loop + new Vector3(250f, 0f, 0f), true);
            Mouse(target + new Vector3(-200f, 100f, 0f), true);
            Mouse(target + new Vector3(-200f, 100f, 0f), false);
            Assert.True(TutorialSystem.IsTutorialOpen());
            // Within about 36 px of the mark, the drop counts and lands the piece on it.
            Mouse(target + new Vector3(30f, -20f, 0f), true);
            Mouse(target + new Vector3(30f, -20f, 0f), false, 2);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.True(EventSystemOn);

            // Centred on the mark, (12, 7), the loop starts at the Start's end
            Assert.Equal(new[] { "Start", "End", "Loop" }, Pieces);
            // The third child is the loop. Centred on (12, 7), its origin is (8, 4), at the
            // Start's end. It costs 150.
            Assert.Equal(new Vector3(8, 4, 0), Level.prefabContainer.transform.GetChild(2).position);
            Assert.Equal(150, Spent);
        }

        [Fact]
        public void Level4TutorialPlacesFlipsAndMovesTheCurve()
        {
            Play(4, reached: 4, played: 3);
            Press("ClosePopup", 60); // the camera takes in the whole level
            Vector3 curve = Position("180° Curve");
            Assert.Equal("Drag", Pointer.animator.lastPlayed);
            Assert.Equal(curve, Pointer.transform.position);

            // Onto the first mark
            Vector3 target = Screen("TutorialTarget01");
            // Unflipped, the piece's origin for centre (12, 7) is (9, 9).
            DragPiece("180° Curve", target);
            Assert.Contains("piece 180° Curve at (9.0, 9.0, 0.0)", Game.Describe()); // centred on the mark, (12, 7)

            // A tap flips it: the vignette leaves only the mark
            Game.Run(30);
            Assert.Equal("Tap", Pointer.animator.lastPlayed);
            // The pointer was placed when the camera was still moving, hence 40 px of tolerance.
            AssertNear(target, Pointer.transform.position, 40f); // as the last step saw it, the camera still moving
            Assert.Equal("TAP A PIECE TO FLIP IT.", Tutorial.tutorialText.text);
            Assert.True(Tutorial.darkVignette.IsVisible());
            Tap(target);
            Assert.Contains("flipped", Game.Describe());
            Assert.Equal(0.25f, Gui.timeLimitForTap);

            // Hold it, then drag it to the second mark: only a drop there ends the step
            Game.Run(32);
            Assert.Equal("HOLD A PIECE, THEN DRAG IT TO MOVE IT.", Tutorial.tutorialText.text);
            Assert.Equal("Drag", Pointer.animator.lastPlayed);
            Vector3 second = Screen("TutorialTarget02");
            // Held for 45 frames, the piece is picked up for moving.
            Mouse(target, true, 45);
            Assert.True(StateGame.instance.piecePlacing.IsPlacing());
            Mouse(second + new Vector3(-20f, 20f, 0f), true);
            Mouse(second + new Vector3(-20f, 20f, 0f), false, 2);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.True(EventSystemOn);
            // Flipped, the origin for centre (18, 8) is (20, 11). Moving and flipping cost nothing
            // beyond the 100 spent.
            Assert.Contains("piece 180° Curve at (20.0, 11.0, 0.0) flipped", Game.Describe()); // centred on (18, 8)
            Assert.Equal(100, Spent);
        }

        [Fact]
        public void Level5TutorialGivesThreeHintsAndShowsOne()
        {
            // The tutorial gives 3 hints to a player holding none.
            Play(5, reached: 5, played: 4, hints: 0);
            Game.Run(10);
            Assert.Equal(3, Player.hintsAvailable);
            Assert.Equal("STUCK? TAP HERE TO USE A HINT.", Tutorial.tutorialText.text);
            Assert.Equal(Position("HintButton"), Pointer.transform.position);
            Assert.Equal("3", Gui.hintsAvailableNumTxt.text);

            Press("HintButton", 1);
            Assert.Contains("mode hint", Game.Describe());
            Game.Run(70);
            Assert.Equal("TAP ON THE LEVEL TO SEE THAT PART OF THE SOLUTION.", Tutorial.tutorialText.text);
            Vector3 target = Screen("TutorialTarget01");
            AssertNear(target, Pointer.transform.position);
            Assert.False(EventSystemOn);

            Tap(target);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.True(EventSystemOn);
            Assert.True(StateGame.instance.hintVisible);
            // 3 − 1: the hint is spent on the tap on the level, not on the button press.
            Assert.Equal(2, Player.hintsAvailable);
        }

        // A real shortfall (a rail that costs more than is left) shows the tip in a level without a tutorial of its
        // own, once; it is saved as seen
        [Fact]
        public void TheBudgetTipShowsOnARealShortfallOnceAndIsSaved()
        {
            Play(7, reached: 7, played: 6);
            if (UnlockPopupGui.IsOpen())
                Press("ClosePopup");
            Game.Run(30);
            Assert.False(TutorialSystem.IsTutorialOpen());

            Press("DrawMode");
            // The rail is refused whole, so nothing is spent.
            Drag(new Vector2(8, 8), new Vector2(20, 2), new Vector2(31, -4)); // 260 of a 230 budget
            Assert.Equal(0, Spent);
            Assert.Contains("Error", OneShots);
            Assert.True(TutorialSystem.IsTutorialOpen());
            Assert.True(Tutorial.insufficientBudgetTutorialSeen);
            Assert.True(Tutorial.popupBox.activeSelf);
            Assert.Equal("TextBoxOpen", Tutorial.popupBoxAnimator.lastPlayed);
            Assert.Equal("NOT ENOUGH BUDGET! DRAW SHORTER RAILS OR USE CHEAPER PIECES.", Tutorial.tutorialText.text);
            // The tip lasts 6 seconds, 360 frames: still open at 350, closed by 370.
            Game.Run(350); // shown 6 seconds
            Assert.True(TutorialSystem.IsTutorialOpen());
            Game.Run(20);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Equal("TextBoxClose", Tutorial.popupBoxAnimator.lastPlayed);

            Press("DrawMode");
            Drag(new Vector2(8, 8), new Vector2(20, 2), new Vector2(31, -4));
            // Seen once, the tip does not show for a second shortfall.
            Assert.False(TutorialSystem.IsTutorialOpen());

            // Saved (the options save on closing): the next start knows it, and a new level has no tip waiting
            Press("Options");
            // Closing the options saves. Close and Play then start from that save.
            Press("CloseOptions");
            Close();
            Play(8, reached: 8, played: 7);
            Assert.True(Tutorial.insufficientBudgetTutorialSeen);
            // With the tip seen, the new level gets no step waiting for a shortfall.
            Assert.Empty(Tutorial.GetComponents<TutorialStep>());
        }

        // ---- Music and sound

        [Fact]
        public void ALevelCrossfadesFromTheMenuMusicToItsEnvironmentsMusic()
        {
            Map(11, 11);
            Press("Level_11", 1);
            float lowest = 1f;
            // Up to 300 frames for the clip to change, recording the lowest volume on the way.
            for (int i = 0; i < 300 && Music.clip.name == "music_main_menu"; i++)
            {
                Game.Run(1);
                lowest = Mathf.Min(lowest, Music.volume);
            }
            Assert.Equal("music_north_america", Music.clip.name);
            Assert.True(lowest < 0.1f); // faded out first
            Assert.True(Music.isPlaying);
            Assert.True(Music.volume < 0.2f); // then in
            Game.Run(40);
            Assert.Equal(1f, Music.volume);
        }

        [Fact]
        public void ARunPlaysTheCartsSoundsWhichTheSettingsMute()
        {
            Play(1, reached: 1, played: 1);
            DrawStartToEnd();
            Press("Options");
            Press("Music");
            Press("Sfx");
            Press("CloseOptions");
            Assert.True(Music.mute);
            Assert.True(Music.isPlaying);
            Assert.All(Sfx, s => Assert.True(s.mute));
            // Cleared so that the checks below see only the run's sounds.
            foreach (AudioSource s in Sfx)
                s.playedOneShots.Clear();

            Press("Play", 60);
            Assert.Contains("Button_Cart", OneShots);
            Assert.Contains("Cart_Start", OneShots);
            AudioSource run = Assert.Single(Sfx, s => s.clip != null && s.clip.name == "Cart_Run" && s.isPlaying);
            Assert.True(run.loop);
            Assert.True(run.mute);
            Assert.Equal(0.75f, run.volume); // up to full while on the rails
            Assert.True(run.pitch > 0.8f); // higher as the cart speeds up

            Press("Stop");
            Assert.False(run.isPlaying);
            Press("Options"); // stopped, it stays so through the pause and the resume
            Assert.False(run.isPlaying);
            Press("CloseOptions");
            Assert.False(run.isPlaying);

            Press("Play", 60); // run again and reset from the options: the reset level is silent
            Press("Options");
            Press("ResetLevel");
            Assert.DoesNotContain(Sfx, s => s.clip != null && s.clip.name == "Cart_Run" && s.isPlaying);
        }
    }
}
