/*
 * Scenarios driven through the game's buttons and frames: the options panel's music and sfx
 * toggles, progress reset and credits, with what of them survives Restart; the pages the panel
 * opens; the world map's first tutorial; a hand-built drag step that exercises TutorialSystem's
 * input filter through INPUT; and the music and button sounds. Each test boots with Start or
 * StartWithProgress, presses named buttons, then reads back components found by object name.
 */
using System.Linq;
using Rollercoaster;
using RollerCoaster.Host;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    // Options, the world map's tutorial, the tutorial's input filter, music and sound, links
    public class OptionsTests : GameTest
    {
        /// <summary>
        /// Looks up the scene object by name and returns its component of type T.
        /// </summary>
        static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        static OptionsGUI Options => Find<OptionsGUI>("OptionsPanel");

        // ---- Options

        [Fact]
        public void MusicAndSfxToggleMuteTheirSourcesAndAreReadBackAtTheNextStart()
        {
            Start();
            Press("Options");
            // Music starts on with no saved options.
            Assert.True(Options.musicToggle.isOn);
            Press("Music");
            // Sfx is switched off in the same visit, so each setting's persistence is checked
            // separately.
            Press("Sfx");
            Assert.False(MusicManager.musicActive);
            Assert.False(AudioManager.sfxActive);
            Assert.True(Music.mute);
            Assert.All(Sfx, s => Assert.True(s.mute));
            Press("CloseOptions"); // saves

            Restart();
            Assert.False(MusicManager.musicActive);
            Assert.False(AudioManager.sfxActive);
            Assert.True(Music.mute);
            Assert.True(Music.isPlaying); // muted, not stopped
            Assert.All(Sfx, s => Assert.True(s.mute));
            Press("Options");
            Assert.False(Options.musicToggle.isOn);
            Assert.False(Options.sfxToggle.isOn);

            // Music back on, sfx left off
            Press("Music");
            // Only music is toggled back; after the restart sfx must still be off, so the two
            // flags are saved independently.
            Press("CloseOptions");
            Restart();
            Assert.True(MusicManager.musicActive);
            Assert.False(Music.mute);
            Assert.False(AudioManager.sfxActive);
        }

        [Fact]
        public void ResetProgressAsksFirstNoKeepsTheProgressYesResetsIt()
        {
            // The progress is set before the boot, so the reset works on loaded values.
            StartWithProgress(p =>
            {
                p.maxStarsCollectedInLevels[0] = 5;
                p.maxScoreInLevels[0] = 900;
                p.maxLevelReached = 2;
                p.maxLevelPlayed = 1;
                p.hintsAvailable = 4;
            });
            // Set so the check after Yes shows the reset clears tutorial state too.
            Tutorial.insufficientBudgetTutorialSeen = true;
            Press("Options");

            Press("ResetProgress");
            ConfirmationPopupGUI popup = Find<ConfirmationPopupGUI>("ResetConfirm");
            Assert.Equal("Open", popup.anim.lastPlayed);
            Assert.Equal("RESET ALL YOUR PROGRESS?\nTHIS CANNOT BE UNDONE.", popup.message.text);
            // The popup is a question, so both answers are offered.
            Assert.True(popup.yesButt.activeSelf && popup.noButt.activeSelf);

            Press("No");
            Assert.Equal("Close", popup.anim.lastPlayed);
            // Held across the reset: the checks after Yes read this same Player, so the reset
            // changes it in place.
            Player player = Player;
            Assert.Equal(2, player.maxLevelReached);
            Assert.Equal(5, player.GetTotalStarsCollected());
            Assert.True(Tutorial.insufficientBudgetTutorialSeen);

            Press("ResetProgress");
            Press("Yes");
            // Level reached goes back to 1, not 0, so level 1 stays open after a reset.
            Assert.Equal(1, player.maxLevelReached);
            Assert.Equal(0, player.maxLevelPlayed);
            Assert.Equal(0, player.GetTotalStarsCollected());
            Assert.Equal(0, player.GetTotalScore());
            Assert.Equal(0, player.hintsAvailable);
            Assert.False(Tutorial.insufficientBudgetTutorialSeen);
            Assert.Equal(0, State); // from the main menu: no transition
            Assert.False(States.IsTransitioning);

            Restart(); // the reset was saved
            Assert.Equal(1, Player.maxLevelReached);
            Assert.Equal(0, Player.GetTotalStarsCollected());
        }

        [Fact]
        public void CreditsOpenInPlaceOfTheOptionsAndClosingThemReopensTheOptions()
        {
            Start();
            Press("Options");
            // OPEN is a static flag, read here to see which panel counts as open.
            Assert.True(OptionsGUI.OPEN);

            Press("Credits");
            ConfirmationPopupGUI credits = Find<ConfirmationPopupGUI>("CreditsPopup");
            Assert.Equal("Open", credits.anim.lastPlayed);
            // The credits take the options' place: the panel is closed and animated out.
            Assert.False(OptionsGUI.OPEN);
            Assert.Equal("Close", Options.anim.lastPlayed);

            Press("CloseCredits");
            Assert.Equal("Close", credits.anim.lastPlayed);
            // Closing the credits reopens the options, with their Open animation.
            Assert.True(OptionsGUI.OPEN);
            Assert.Equal("Open", Options.anim.lastPlayed);
        }

        [Fact]
        public void TheLinksAndTheStorePagesOpen()
        {
            Start();
            Press("Options");
            Press("DaltavikLink");
            Press("TeldevioLink");
            Press("AndroidStore");
            Press("iOSStore");

            // The four presses open their pages in the order pressed.
            Assert.Equal(new[]
            {
                "http://www.publisher.example", "http://www.studio.example",
                "http://play.google.com/store/apps/details?id=com.example.app",
                "https://itunes.apple.com/us/app/app-name/idAPP_ID?ls=1&mt=8"
            }, Application.openedURLs);
        }

        // ---- Tutorials

        [Fact]
        public void TheFirstVisitToTheMapPointsAtLevel1UntilTheLevelIsChosen()
        {
            Start();
            Press("Play", 60);

            // A player with no level played gets the map tutorial on arrival.
            Assert.True(TutorialSystem.IsTutorialOpen());
            TutorialPointer pointer = Tutorial.pointerObject;
            Vector3 level1 = GameObject.Find("Level_01").transform.position;
            Assert.Equal("Tap", pointer.animator.lastPlayed);
            Assert.Equal(level1, pointer.transform.position);
            // The pointer sits on Level_01's button, turned 30° about z.
            Assert.Equal(30f, pointer.transform.rotation.eulerAngles.z, 3);

            // The vignette darkens all but Level_01's button, whose rect (120 wide) is the click zone
            DarkVignette vignette = Tutorial.darkVignette;
            Assert.True(vignette.IsVisible());
            Assert.True(vignette._top_left.gameObject.activeSelf);
            // The click zone is centred on the button's position.
            Assert.Equal((Vector2)level1, vignette._click_zone.anchoredPosition);
            Assert.Equal(new Vector2(120, 120), vignette._click_zone.rect.size);

            // The map doesn't scroll under the tutorial
            DraggableMap map = UnityEngine.Object.FindObjectOfType<DraggableMap>();
            // The map script is disabled for the tutorial, so a drag from x 1000 to 400 leaves the
            // map where it was.
            Assert.False(map.enabled);
            float mapX = map.map.position.x;
            Mouse(1000, 500, true);
            Mouse(700, 500, true);
            Mouse(400, 500, false);
            Assert.Equal(mapX, map.map.position.x);

            // A tap in the zone is not the step's end: choosing the level is
            Mouse(level1.x, level1.y, true);
            Mouse(level1.x, level1.y, false);
            Assert.True(TutorialSystem.IsTutorialOpen());

            // Pressing the Level_01 button closes the tutorial and starts the transition to the
            // level.
            Press("Level_01", 2);
            Assert.True(States.IsTransitioning);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Equal("Hide", pointer.animator.lastPlayed);
            // The step components are removed with the tutorial.
            Assert.Empty(Tutorial.GetComponents<TutorialStep>());
            // The vignette is hidden after 15 more frames.
            Game.Run(15);
            Assert.False(vignette.IsVisible());
        }

        [Fact]
        public void OnceALevelIsPlayedTheMapHasNoTutorialAndScrolls()
        {
            // One level played, so the map opens without the tutorial.
            StartWithProgress(p => { p.maxLevelPlayed = 1; p.maxLevelReached = 2; p.maxStarsCollectedInLevels[0] = 3; });
            Press("Play", 60);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Empty(Tutorial.GetComponents<TutorialStep>());
            Assert.True(UnityEngine.Object.FindObjectOfType<DraggableMap>().enabled);
        }

        // What the game reads of INPUT each frame, as a script's Update reads it
        class InputProbe : MonoBehaviour
        {
            /// <summary>
            /// Copied each frame, so the test reads what a script's Update would have seen.
            /// </summary>
            public bool down, up, touching;
            public Vector2 position;

            void Update()
            {
                down = INPUT.GetTouchDown();
                up = INPUT.GetTouchUp();
                touching = INPUT.IsTouching();
                position = INPUT.MousePosition();
            }
        }

        // A drag step of the level tutorials (DrawRailStartToEnd, DragLoopToPosition...) bounds the input to a drag
        // from the pointed point to the target with TutorialSystem.SetInputBounds and INPUT's validation function;
        // the steps' own setups need a level's objects, so this one is set up the same way on the main menu
        [Fact]
        public void TheDragFilterLetsThroughOnlyADragFromThePointedZoneToTheTarget()
        {
            Start();
            InputProbe probe = new GameObject("Probe").AddComponent<InputProbe>();
            TutorialSystem tutorial = Tutorial;
            TutorialStep step = tutorial.gameObject.AddComponent<TutorialStep>();
            // The step ends on a touch in its designated zone, which here is the filter's drag to
            // the target.
            step.exitCondition = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
            Vector2 from = new Vector2(300, 200), to = new Vector2(900, 400);
            step.onStart = () =>
            {
                tutorial.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, from, to);
                // INPUT runs every read through the tutorial's drag check; SetInputBounds gives it
                // the pointed point, 150 around it and the target.
                INPUT.SetValidationFunction(tutorial.ValidateInputForDrag);
                tutorial.SetInputBounds(from, 150, to);
                return false;
            };
            // One frame starts the step, which runs onStart.
            Game.Run(1);
            Assert.True(TutorialSystem.IsTutorialOpen());
            Assert.Equal("Drag", tutorial.pointerObject.animator.lastPlayed);

            // Two fingers: cancelled
            Input.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began },
                new Touch { fingerId = 1, position = to, phase = TouchPhase.Began });
            Game.Run(1);
            Assert.False(probe.down || probe.touching);
            // The touches are cleared so the mouse drives the rest.
            Input.SetTouches();

            // A press outside the pointed zone is cancelled, and so is all of it until it's lifted
            Mouse(700, 600, true);
            Assert.False(probe.down || probe.touching);
            Mouse(320, 210, true);
            Assert.False(probe.down || probe.touching);
            Mouse(320, 210, false);
            Assert.False(probe.up);

            // A press in the zone goes through, at the pointed point
            Mouse(380, 250, true);
            Assert.True(probe.down);
            Assert.Equal(from, probe.position);
            Mouse(600, 300, true);
            Assert.True(probe.touching);
            Assert.Equal(new Vector2(600, 300), probe.position);

            // Lifted short of the target: held on as if still dragging
            Mouse(600, 300, false);
            Assert.False(probe.up);
            Assert.True(TutorialSystem.IsTutorialOpen());

            // Lifted near the target: lifted at the target; the filter is removed and the step ends
            Mouse(600, 300, true);
            // 71 px from the target: the position reads as the target already while the press is
            // held.
            Mouse(850, 350, true);
            Assert.Equal(to, probe.position);
            Mouse(850, 350, false);
            Assert.True(probe.up);
            Assert.Equal(to, probe.position);
            Assert.False(TutorialSystem.IsTutorialOpen());
            Assert.Equal("Hide", tutorial.pointerObject.animator.lastPlayed);
            // With the step over, a press anywhere goes through at its own position.
            Mouse(100, 100, true);
            Assert.True(probe.down);
            Assert.Equal(new Vector2(100, 100), probe.position);
            Mouse(100, 100, false);
        }

        // ---- Music and sound

        [Fact]
        public void TheMainMenuMusicPlaysFromTheStart()
        {
            Start();
            // The main menu's track plays looped from the first frame.
            Assert.Equal("music_main_menu", Music.clip.name);
            Assert.True(Music.isPlaying);
            Assert.True(Music.loop);
            Assert.False(Music.mute);
        }

        [Fact]
        public void ButtonSoundsPlayThroughTheSfxSourcesWhichTheOptionsPauseAndMute()
        {
            StartWithProgress(p => p.maxLevelPlayed = 1); // no map tutorial, whose vignette holds the screen
            Press("Play", 60);
            // Pressing Play played the Button click once across all sfx sources.
            Assert.Single(Sfx.SelectMany(s => s.playedOneShots), c => c.name == "Button");

            // Back to the main menu, where the options are.
            Press("Back", 60);
            Press("Options");
            Assert.All(Sfx, s => Assert.False(s.enabled)); // paused while the options are open
            Press("Sfx");
            Press("CloseOptions");
            Assert.All(Sfx, s => Assert.True(s.enabled));

            // Cleared so that only the next press's sounds are counted.
            foreach (AudioSource s in Sfx)
                s.playedOneShots.Clear();
            Press("Play", 60);
            // The click still plays, on one of the sources, but that source is muted because sfx
            // was turned off.
            AudioSource played = Assert.Single(Sfx, s => s.playedOneShots.Any(c => c.name == "Button"));
            Assert.True(played.mute);
        }
    }
}
