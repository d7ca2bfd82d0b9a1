using System;
using System.Collections.Generic;
using System.IO;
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
    // A test through the game as the host runs it: booted on a fresh data folder, played through its buttons and
    // touches. The statics of the game and of the services' stand-ins survive EngineLoop.Reset, so each test, and each
    // start after the game was closed, begins from a fresh process's values: the services answer as their stand-ins
    // do (unpaid, no ad, not signed in, online) unless a test says otherwise.
    public abstract class GameTest : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder and
        /// reads no other test's save.
        /// </summary>
        protected readonly string folder = Directory.CreateTempSubdirectory().FullName;

        protected GameTest()
        {
            // Also run before the test, so no test depends on what an earlier test left behind.
            ResetStatics();
        }

        public override void Dispose()
        {
            ResetStatics();
            base.Dispose();
        }

        // Every static that the game or a test changes, back to its declared value (Spil.Reset also drops the ad
        // handlers of the objects gone)
        static void ResetStatics()
        {
            Spil.Reset();
            StandInStore.ApprovePurchases = false;
            Social.signedIn = false;
            Social.reportedProgress.Clear();
            Analytics.transactions.Clear();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.openedURLs.Clear();
            MusicManager.musicActive = true;
            AudioManager.sfxActive = true;
            // Cleared as well because a test that ends during a flyover leaves LOCK_INPUT set
            // (ALongLevelOpensWithAFlyoverToTheEndAndBack shows the flyover sets it).
            INPUT.LOCK_INPUT = false;
            INPUT.SetValidationFunction(null);
            OptionsGUI.OPEN = false;
            Time.timeScale = 1f;
        }

        // ---- Start

        // Boots as the host does and runs until the main menu's attract coaster is built
        protected void Start()
        {
            Game.Start(folder);
            // The ?? false keeps waiting while no LevelMainMenu exists yet; after 120 frames
            // RunUntil fails the test.
            RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelMainMenu>()?.initialized ?? false, 120);
        }

        // The game closed: every object gone, the statics as a fresh process has them
        protected static void Close()
        {
            // The folder stays, so a later Start reads what was saved in it.
            EngineLoop.Reset();
            ResetStatics();
        }

        // The game closed and started again: it reads what the last one saved
        protected void Restart()
        {
            Close();
            Start();
        }

        // A first start that plays to the progress given (saved as the game saves it), then the next start
        protected void StartWithProgress(Action<Player> progress)
        {
            Start();
            progress(Player);
            // Saved before the restart so the second start finds the progress in folder.
            Player.saveGame.Save();
            Restart();
        }

        // Boots with the progress given (the levels before `reached` won with all their stars, the continents those
        // reach unlocked as the map unlocks them, once their first level is reached, and the hints), and opens the map
        protected void Map(int reached, int played, int hints = 0)
        {
            Start();
            Player p = Player;
            p.maxLevelReached = reached;
            p.maxLevelPlayed = played;
            p.hintsAvailable = hints;
            // Indexes 0 to reached - 2 are levels 1 to reached - 1: with reached 3, levels 1 and 2
            // get all their stars.
            for (int i = 0; i < reached - 1; i++)
                p.maxStarsCollectedInLevels[i] = p.starsAvailableInLevels[i];
            p.UpdateReachedContinent();
            // Unlocks one continent at a time and never past maxContinentReached, so only a
            // continent whose first level is within reached unlocks.
            while (p.maxContinentUnlocked < p.maxContinentReached && reached >= p.GetFirstLevelOfContinent((Continents)(p.maxContinentUnlocked + 1)))
                p.maxContinentUnlocked++;
            Press("Play", 120);
        }

        // Picks the level on the world map, dragged first until its button is on the screen, and runs until it is loaded
        protected static void Load(int level)
        {
            Transform button = GameObject.Find("Level_" + level.ToString("00")).transform;
            // The button must lie between x 60 and x 1220 of the 1280-wide screen; each pass drags
            // 600 pixels, positive when the button is left of 60.
            for (int drag = 0; button.position.x < 60 || button.position.x > 1220; drag++)
            {
                // At most ten drags, so a button that never comes on screen fails the test instead
                // of looping forever.
                Assert.True(drag < 10, "Level_" + level + " not on the screen");
                float by = button.position.x < 60 ? 600 : -600;
                Mouse(640, 200, true);
                Mouse(640 + by, 200, true);
                Mouse(640 + by, 200, true); // held still: no throw
                Mouse(640 + by, 200, false);
            }
            Press("Level_" + level.ToString("00"), 1);
            // Up to 300 frames for the game state to exist, the loading screen to be gone and any
            // state change to be over.
            RunUntil(() => StateGame.instance != null && !LoadingScreenController.IsVisible() && !States.IsTransitioning, 300);
        }

        // Boots with that progress and loads the level from the map
        protected void Play(int level, int reached, int played, int hints = 0)
        {
            Map(reached, played, hints);
            Load(level);
        }

        // Runs until a long level's opening flyover, which holds the input, is over
        protected static void PastTheFlyover() => RunUntil(() => !StateGame.instance.cameraController.IsAnimationRunning, 600);

        // Runs frames until the condition holds (checked once a frame), at most that many
        protected static void RunUntil(Func<bool> condition, int frames = 1800)
        {
            // Checked before each frame, so a condition that is already true runs no frame; with
            // frames 3, three frames run and the fourth check fails.
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < frames, "not within " + frames + " frames");
                Game.Run(1);
            }
        }

        // ---- Input

        // Taps the button (Buttons.Press: a touch down and up at its screen point, then its OnClick), then runs frames
        protected static void Press(string button, int frames = 5)
        {
            // A missing button fails the test at once, before any frame runs.
            Assert.True(Buttons.Press(button), "no button " + button);
            Game.Run(frames);
        }

        // The screen point of a world position, as the game camera projects it
        protected static Vector3 Screen(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));

        // The touch held or lifted at a screen point, then frames run
        protected static void Mouse(Vector3 screen, bool held, int frames = 1)
        {
            Input.SetMouse(screen, held);
            Game.Run(frames);
        }

        protected static void Mouse(float x, float y, bool held) => Mouse(new Vector3(x, y, 0f), held);

        // A tap at a screen point: down for a frame, then lifted and frames run
        protected static void Tap(Vector3 screen, int frames = 1)
        {
            Mouse(screen, true);
            Mouse(screen, false, frames);
        }

        // A touch drag through screen points: down at the first, moved through the others, lifted at the last
        protected static void DragOnScreen(params Vector3[] points)
        {
            // Needs at least one point, or the lift throws at points[-1]; each point gets one held
            // frame, and the lift repeats the last point and runs two frames.
            foreach (Vector3 p in points)
                Mouse(p, true);
            Mouse(points[points.Length - 1], false, 2);
        }

        // A touch drag through world points, each projected as the touch gets there
        protected static void Drag(params Vector2[] points)
        {
            foreach (Vector2 p in points)
                Mouse(Screen(p.x, p.y), true);
            // The last point is projected again for the lift, from the camera as it is at that
            // moment.
            Vector2 last = points[points.Length - 1];
            Mouse(Screen(last.x, last.y), false, 2);
        }

        // Two fingers at once, then a frame
        protected static void Touches(Vector2 a, Vector2 b, TouchPhase phase)
        {
            // Finger ids 0 and 1 are both in the same phase; Input.SetTouches() with no touches
            // clears them, as PanAndPinchZoomStayWithinTheCameraLimits does.
            Input.SetTouches(new Touch { fingerId = 0, position = a, phase = phase }, new Touch { fingerId = 1, position = b, phase = phase });
            Game.Run(1);
        }

        // The palette's item of a piece
        protected static RCElementViewItem Item(string piece) => Gui.piecesPanel.GetComponentsInChildren<RCElementViewItem>().First(i => i.name == piece);

        // Drags a piece out of the palette onto the level, its grid centre following the touch to the screen point given
        protected static void DragPiece(string piece, Vector3 screen)
        {
            Vector3 item = Item(piece).transform.position;
            Mouse(item, true);
            Mouse(item + new Vector3(250f, 0f, 0f), true);
            Mouse(screen, true);
            Mouse(screen, false, 2);
        }

        protected static void DragPiece(string piece, float x, float y) => DragPiece(piece, Screen(x, y));

        // ---- What the game shows

        protected static TALRORA_StatesManager States => TALRORA_StatesManager.instance;
        protected static int State => States.currentStateIndex;
        protected static Player Player => Player.instance;
        /// <summary>
        /// Looked up on every use, so these follow whatever scene is loaded; when there is no
        /// GameGUI, Gui is null and Level throws.
        /// </summary>
        protected static GameGUI Gui => UnityEngine.Object.FindObjectOfType<GameGUI>();
        protected static Level Level => Gui.currentLevel;
        protected static int Spent => Level.BudgetSpent(0);
        /// <summary>
        /// Tests rely on the order: after a load, [0] is the Start station's path and [1] the End
        /// station's.
        /// </summary>
        protected static List<BezierRailPath> Paths => PathsManager.instance.paths;
        /// <summary>
        /// Names come in sibling order, and tests compare whole arrays, so the order matters.
        /// </summary>
        protected static string[] Pieces => Level.prefabContainer.transform.Cast<Transform>().Select(t => t.name).ToArray();
        protected static VehicleController Vehicle => StateGame.instance.vehicleController;
        protected static StateResult Result => UnityEngine.Object.FindObjectOfType<StateResult>();
        protected static TutorialSystem Tutorial => TutorialSystem.GetTutorialSystem();

        protected static AudioSource Music => GameObject.Find("MUSIC_SOURCE").GetComponent<AudioSource>();
        protected static AudioSource[] Sfx => GameObject.Find("SFX_SOURCES").GetComponents<AudioSource>();
        /// <summary>
        /// Clip names, source by source in the order GetComponents returns the sources.
        /// </summary>
        protected static string[] OneShots => Sfx.SelectMany(s => s.playedOneShots).Select(c => c.name).ToArray();

        /// <summary>
        /// The cast throws unless Spil.Instance is the in-memory implementation.
        /// </summary>
        protected static SpilInMemoryImplementation Spil => (SpilInMemoryImplementation)SpilGames.Unity.Spil.Instance;
        protected static List<SpilEvent> Events(string name) => Spil.events.Where(e => e.name == name).ToList();
    }
}
