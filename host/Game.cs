using System.Text;
using Rollercoaster;
using UnityEngine;

namespace RollerCoaster.Host
{
    // What the Unity player does for this game: registers the assets and the scenes, builds the boot objects of
    // the first scene and runs frames
    public static class Game
    {
        public static void Start(string persistentDataPath)
        {
            Application.persistentDataPath = persistentDataPath;
            Screen.SetResolution(1280, 720, true);
            Assets.RegisterAll();
            Scenes.RegisterAll();
            EngineLoop.Build(Boot.Create);
        }

        public static void Run(int frames)
        {
            EngineLoop.Frames(frames);
        }

        public static string Describe()
        {
            StringBuilder text = new StringBuilder();
            TALRORA_StatesManager states = TALRORA_StatesManager.instance;
            if (states != null && states.currentStateIndex >= 0)
                text.AppendLine("state " + states.currentStateIndex + " " + states.statesFlow.states[states.currentStateIndex].Name
                    + (states.IsTransitioning ? " (transitioning)" : ""));
            Player p = Player.instance;
            if (p != null)
                text.AppendLine("player maxLevelReached " + p.maxLevelReached + ", maxLevelPlayed " + p.maxLevelPlayed
                    + ", continent reached " + p.maxContinentReached + ", unlocked " + p.maxContinentUnlocked
                    + ", stars " + p.GetTotalStarsCollected() + "/" + p.maxStarsInGame + ", score " + p.GetTotalScore()
                    + ", hints " + p.hintsAvailable);
            if (LoadingScreenController.instance != null && LoadingScreenController.IsVisible())
                text.AppendLine("loading screen shown");
            LevelMainMenu attract = Object.FindObjectOfType<LevelMainMenu>();
            if (attract != null && attract.initialized)
            {
                VehicleController vehicle = attract.vehicleController;
                Level level = attract.GetComponentInChildren<Level>();
                text.AppendLine("attract coaster: " + PathsManager.instance.paths.Count + " path(s), stars " + level.StarsCollected() + "/" + level.starsAvailable
                    + (vehicle.gameObject.activeSelf ? ", vehicle at " + vehicle.transform.position + " speed " + vehicle.Speed().ToString("0.0") + " (" + vehicle.GetCurrentState().GetType().Name + ")" : ", vehicle waiting"));
            }
            StateWorldMap map = Object.FindObjectOfType<StateWorldMap>();
            if (map != null && p != null)
            {
                int playable = 0;
                while (playable < Player.levelsNum && p.IsLevelPlayable(playable + 1))
                    playable++;
                text.Append("world map: levels 1-" + playable + " playable, continent blocks shown:");
                foreach (MapBlockGUI block in map.continentBlocks)
                    if (block.gameObject.activeSelf)
                        text.Append(" " + block.name);
                text.AppendLine();
            }
            return text.ToString().TrimEnd();
        }
    }
}
