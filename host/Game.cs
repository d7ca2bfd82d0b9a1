/*
 * Boots the game and reports on it. Start sets the save folder and the screen size, then registers
 * the assets and the scenes. Only after that does EngineLoop.Build run Boot.Create, which loads
 * the "StateFlow" asset that Assets registers. Run advances the engine by whole frames. Describe
 * builds a text snapshot from the singletons and scene objects that exist at the moment, adding
 * each part only when its object is present.
 */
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
            // Set before any boot object is built.
            Application.persistentDataPath = persistentDataPath;
            // The boot layout assumes this size: the loading bar's x of 640 is the middle of the
            // 1280-pixel width.
            Screen.SetResolution(1280, 720, true);
            // RegisterAll returns at once after its first run, so a second Start does not register
            // the assets twice.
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
            // A negative index means no state has begun yet, and indexing the flow's states with
            // it would throw.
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
            // Skipped until the attract coaster is initialized, because its vehicle and level are
            // read directly below.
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
                // Counts playable levels from level 1 and stops at the first level that is not
                // playable. If levels 1 to 3 and 5 are playable, it reports "levels 1-3"; if level
                // 1 is not, it reports "levels 1-0".
                while (playable < Player.levelsNum && p.IsLevelPlayable(playable + 1))
                    playable++;
                text.Append("world map: levels 1-" + playable + " playable, continent blocks shown:");
                foreach (MapBlockGUI block in map.continentBlocks)
                    if (block.gameObject.activeSelf && Buttons.Shown(block.GetComponent<Animator>()))
                        text.Append(" " + block.name);
                text.AppendLine();
            }
            GameScene.Describe(text);
            Sound(text);
            ShopLine(text);
            // TrimEnd drops the newline left by the last AppendLine.
            return text.ToString().TrimEnd();
        }

        // The open shop: its prices (or "---" when off), remove-ads owned, and the rewarded video's state
        static void ShopLine(StringBuilder text)
        {
            ShopGui shop = ShopGui.instance;
            if (shop == null || !shop.gameObject.activeInHierarchy || !ShopGui.IsOpen())
                return;
            // The rewarded video counts as available when its button is interactable.
            bool video = shop.watchAdButton.GetComponent<UnityEngine.UI.Button>().interactable;
            text.AppendLine("shop open: hints 20 " + shop.price20.text + ", hints 40 " + shop.price40.text + ", remove ads "
                + (shop.removeAdsOwned.activeSelf ? "owned" : shop.priceAds.text) + ", video "
                + (!video ? "off" : shop.timerTooltip.activeSelf ? "wait (" + shop.timerTooltipText.text + ")" : "ready")
                + (Player.instance.adsDisabled ? ", ads disabled" : ""));
        }

        // The music and sound settings, the options and their popups, the tutorial step on screen
        static void Sound(StringBuilder text)
        {
            // There may be no "MUSIC_SOURCE" object, so the lookup stops at null instead of
            // throwing.
            AudioSource music = GameObject.Find("MUSIC_SOURCE")?.GetComponent<AudioSource>();
            if (music != null)
                text.AppendLine("sound: music " + (music.clip != null ? music.clip.name : "none") + (music.isPlaying ? " playing" : " stopped")
                    + (music.mute ? " (muted)" : "") + ", sfx " + (AudioManager.sfxActive ? "on" : "muted"));
            if (OptionsGUI.OPEN)
                text.AppendLine("options open");
            foreach (ConfirmationPopupGUI popup in Object.FindObjectsOfType<ConfirmationPopupGUI>())
                if (popup.anim.lastPlayed == "Open")
                    text.AppendLine("popup " + popup.name + ": " + (popup.message != null ? popup.message.text.Replace("\n", " ") : ""));
            if (TutorialSystem.IsTutorialOpen())
            {
                TutorialSystem tutorial = TutorialSystem.GetTutorialSystem();
                text.AppendLine("tutorial: pointer " + tutorial.pointerObject.animator.lastPlayed + " at " + tutorial.pointerObject.transform.position
                    + (tutorial.darkVignette.IsVisible() ? ", vignette shown" : "") + (tutorial.popupBoxAnimator.lastPlayed == "TextBoxOpen" ? ", says \"" + tutorial.tutorialText.text + "\"" : ""));
            }
        }
    }
}
