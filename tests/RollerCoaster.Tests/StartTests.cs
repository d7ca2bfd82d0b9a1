using Rollercoaster;
using RollerCoaster.Host;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    // The start: boot into the main menu, the world map by the progress read back
    public class StartTests : GameTest
    {
        /// <summary>
        /// GameObject.Find returns only active objects, so this fails on a hidden one.
        /// </summary>
        static Animator AnimatorOf(string name) => GameObject.Find(name).GetComponent<Animator>();

        [Fact]
        public void StartsIntoTheMainMenuWhereTheAttractCoasterRidesItsLevel()
        {
            Start();

            // 0 is the main menu's state.
            Assert.Equal(0, State);
            Assert.True(GameObject.Find("MainMenu").activeInHierarchy);
            Assert.Null(GameObject.Find("WorldMap"));
            Player player = Player;
            Assert.Equal(35, player.starsAvailableInLevels.Length);
            // 445 stars over 35 levels.
            Assert.Equal(445, player.maxStarsInGame);
            // With no save, only the first level is reached.
            Assert.Equal(1, player.maxLevelReached); // no save: a new game

            // LEVEL_MAIN_MENU's solution joins the Start station, two rails and the End station into one path
            LevelMainMenu attract = UnityEngine.Object.FindObjectOfType<LevelMainMenu>();
            Level level = attract.GetComponentInChildren<Level>();
            Assert.Single(Paths);
            BezierRailPath path = Paths[0];
            BezierRailPath end = Resources.Load<SerializableSpecialPiece>("SpecialPieces/End").path;
            // The End piece's path is relative to its piece, so the joined path ends at the
            // level's end position plus that offset.
            Assert.Equal(level.startPosition, path.FirstPosition(0));
            Assert.Equal(level.endPosition + end.LastPosition(0), path.LastPosition(0));
            Assert.False(LoadingScreenController.IsVisible());

            // After a second the coaster starts from the Start station, collects the stars and passes the End station
            VehicleController vehicle = attract.vehicleController;
            // At most 600 frames, stopping once the cart passes the end. Positions count only
            // while the cart is shown, since a hidden cart's position says nothing of the run.
            float furthest = float.MinValue;
            for (int i = 0; i < 600 && furthest < level.endPosition.x; i++)
            {
                Game.Run(1);
                if (vehicle.gameObject.activeSelf)
                    furthest = Mathf.Max(furthest, vehicle.transform.position.x);
            }
            Assert.True(furthest >= level.endPosition.x);
            Assert.Equal(level.starsAvailable, level.StarsCollected());
            Assert.Equal(8, level.starsAvailable);
        }

        [Fact]
        public void PlayGoesToTheWorldMapAndBackReturnsToTheMainMenu()
        {
            StartWithProgress(p => p.maxLevelPlayed = 1); // no map tutorial, whose vignette holds the screen

            Press("Play", 45);
            Assert.Equal(3, State);
            Assert.Null(GameObject.Find("MainMenu"));
            Assert.True(GameObject.Find("WorldMap").activeInHierarchy);
            // Find misses inactive objects. The attract level is hidden, not destroyed, since it
            // is found active again after Back.
            Assert.Null(GameObject.Find("LevelMainMenu")); // the attract coaster rests behind the map

            Press("Back", 45);
            Assert.Equal(0, State);
            Assert.Null(GameObject.Find("WorldMap"));
            Assert.True(GameObject.Find("LevelMainMenu").activeInHierarchy);
        }

        [Fact]
        public void TheMapLocksLevelsAndContinentsByThePlayersProgress()
        {
            // Ten levels played, but 40 stars: short of the 45 that North America needs
            StartWithProgress(p =>
            {
                // 10 levels × 4 stars = 40. The reached level 11 is the first of North America.
                for (int i = 0; i < 10; i++)
                    p.maxStarsCollectedInLevels[i] = 4;
                p.maxLevelReached = 11;
                p.maxLevelPlayed = 11;
            });
            Press("Play", 90);

            Assert.Equal("LevelButtonUnlocked", AnimatorOf("Level_10").lastPlayed);
            Assert.Equal("LevelButtonLocked", AnimatorOf("Level_11").lastPlayed);
            MapBlockGUI northAmerica = GameObject.Find("Continent_1").GetComponent<MapBlockGUI>();
            Assert.True(northAmerica.popup.activeSelf);
            Assert.Equal("40/45", northAmerica.starsNumTxt.text);
            Assert.False(GameObject.Find("Continent_2").GetComponent<MapBlockGUI>().popup.activeSelf);

            // Five more stars reach the continent, whose levels become playable
            Player player = Player;
            // Level 11 stays locked while its continent is short of stars.
            Assert.False(player.IsLevelPlayable(11));
            // Index 9 is level 10: 4 → 9 brings the total to exactly 45, which is enough. The
            // change counts only after UpdateReachedContinent.
            player.maxStarsCollectedInLevels[9] = 9;
            player.UpdateReachedContinent();
            Assert.Equal(1, player.maxContinentReached);
            Assert.True(player.IsLevelPlayable(11));
            // Level 12 is beyond maxLevelReached, so it stays locked whatever the stars.
            Assert.False(player.IsLevelPlayable(12));
        }

        [Fact]
        public void ANewlyReachedLevelPlaysItsUnlockAnimationOnTheMap()
        {
            StartWithProgress(p =>
            {
                p.maxStarsCollectedInLevels[0] = p.maxStarsCollectedInLevels[1] = p.maxStarsCollectedInLevels[2] = 5;
                p.maxLevelPlayed = 3;
                // Reached is one past played, so level 4 is newly reached and unlocks on this
                // visit.
                p.maxLevelReached = 4;
            });
            Press("Play", 40);
            // Still locked on arrival. The unlock plays after the map has centred.
            Assert.Equal("LevelButtonLocked", AnimatorOf("Level_04").lastPlayed);

            Game.Run(60); // the map centres on the level, then the level unlocks
            Assert.Equal("LevelButtonUnlock", AnimatorOf("Level_04").lastPlayed);
            Assert.Contains("Unlock_Level", OneShots);

            // A level still locked refuses: an error sound, and the map stays
            Press("Level_05", 45);
            Assert.Contains("Error", OneShots);
            Assert.Equal(3, State);
            // A refused level press starts no transition.
            Assert.False(States.IsTransitioning);
        }
    }
}
