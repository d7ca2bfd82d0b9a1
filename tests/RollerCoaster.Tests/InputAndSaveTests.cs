/*
 * Two engine checks built with EngineLoop.Build. The first turns a mouse position into a grid
 * point through the main camera with PathBuilder. The second writes a Player's progress and a
 * tutorial flag with SaveGame into a file under Application.persistentDataPath, then reads them
 * back into a second Player. The objects are created inside the Build callback; the test then sets
 * their fields and drives one frame, or the save and load calls, itself.
 */
using System.Globalization;
using System.IO;
using Rollercoaster;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    public class InputAndSaveTests : EngineTest
    {
        [Fact]
        public void TouchSnapsToTheGridThroughTheMainCamera()
        {
            // Filled in by the Build callback, which runs before the assertions below.
            PathBuilder builder = null;
            EngineLoop.Build(() =>
            {
                GameObject cam = new GameObject("Camera");
                cam.tag = "MainCamera";
                cam.AddComponent<Camera>();
                // Ten units in front of the plane z = 0, so the pixel scale below depends only on
                // that distance and the camera's field of view.
                cam.transform.position = new Vector3(0, 0, -10);
                builder = new GameObject("Builder").AddComponent<PathBuilder>();
            });
            // 720 px span 2 * 10 * tan(30°) world units at the plane z = 0
            float pixelsPerUnit = 360f / (10f * (float)System.Math.Tan(System.Math.PI / 6));

            // pixelsPerUnit is 360 / 5.774 ≈ 62.35, so the mouse sits 3.2 units right of and 1.6
            // units below the screen centre (640, 360): world (3.2, -1.6), which rounds to (3, -2)
            // on the default grid.
            Input.SetMouse(new Vector3(640 + 3.2f * pixelsPerUnit, 360 - 1.6f * pixelsPerUnit, 0), true);
            EngineLoop.Frame();
            Assert.Equal(new Vector3(3, -2, 0), builder.MouseToSnappedPosition(Camera.main));

            // No new frame is needed, since the mouse hasn't moved; on a grid of 2, 3.2 rounds to
            // 4 and -1.6 to -2.
            builder.GridDelta = 2;
            Assert.Equal(new Vector3(4, -2, 0), builder.MouseToSnappedPosition(Camera.main));
        }

        [Fact]
        public void ProgressSurvivesAnEncryptedSaveAndLoad()
        {
            // A new empty folder, so no save left by another run can be loaded.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Application.persistentDataPath = folder;
            Player saved = null, loaded = null;
            EngineLoop.Build(() =>
            {
                new GameObject("Tutorial").AddComponent<TutorialSystem>();
                GameObject players = new GameObject("Players");
                players.SetActive(false);
                saved = players.AddComponent<Player>();
                loaded = players.AddComponent<Player>();
            });
            foreach (Player p in new[] { saved, loaded })
            {
                // Both Players need their per-level arrays before index 4 can be set or loaded
                // into.
                p.maxStarsCollectedInLevels = new int[Player.levelsNum];
                p.maxScoreInLevels = new int[Player.levelsNum];
            }
            saved.maxStarsCollectedInLevels[4] = 3;
            saved.maxScoreInLevels[4] = 2500;
            saved.maxLevelReached = 6;
            saved.maxLevelPlayed = 5;
            saved.maxContinentReached = 1;
            saved.hintsAvailable = 7;
            saved.adsDisabled = true;
            saved.timeOfNextVideoAvailable = new System.DateTime(2025, 4, 3, 13, 5, 6);
            // The tutorial flag lives outside Player but goes into the same save.
            TutorialSystem.GetTutorialSystem().insufficientBudgetTutorialSeen = true;

            SaveGame save = saved.gameObject.AddComponent<SaveGame>();
            save.player = saved;
            // Saved on a device set to one language, loaded after it was set to another
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            save.Save();
            string written = File.ReadAllText(Path.Combine(folder, "GIF.dat"));
            // The key name must not appear as readable text in the written file.
            Assert.DoesNotContain("max_level_reach", written);

            // Cleared, and the same SaveGame pointed at the second Player, so every value checked
            // after Load must come from the file.
            TutorialSystem.GetTutorialSystem().insufficientBudgetTutorialSeen = false;
            save.player = loaded;
            // de-DE writes decimals with a comma, so loading under it checks that values saved
            // under en-US read back the same.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.True(save.Load()); } finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal(3, loaded.maxStarsCollectedInLevels[4]);
            Assert.Equal(2500, loaded.maxScoreInLevels[4]);
            Assert.Equal(6, loaded.maxLevelReached);
            Assert.Equal(5, loaded.maxLevelPlayed);
            Assert.Equal(1, loaded.maxContinentReached);
            Assert.Equal(7, loaded.hintsAvailable);
            Assert.True(loaded.adsDisabled);
            Assert.Equal(new System.DateTime(2025, 4, 3, 13, 5, 6), loaded.timeOfNextVideoAvailable);
            Assert.True(TutorialSystem.GetTutorialSystem().insufficientBudgetTutorialSeen);

            // Content that isn't a save, and then no file at all, each make Load return false.
            File.WriteAllText(Path.Combine(folder, "GIF.dat"), "not a save");
            Assert.False(save.Load());
            File.Delete(Path.Combine(folder, "GIF.dat"));
            Assert.False(save.Load());
        }
    }
}
