using Rollercoaster;
using UnityEngine;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // The scene "MainMenu", which holds two states of the flow (found by their root names):
    // - "MainMenu" (StateMainMenu, state 0): buttons Play, Shop, Options;
    // - "WorldMap" (StateWorldMap, state 3, inactive until entered): the draggable map with the buttons
    //   Level_01..Level_35 and the continent blocks Continent_1..Continent_4, buttons Back and Shop;
    // the attract coaster "LevelMainMenu" (the states' world3d), which holds the machinery that builds and rides
    // LEVEL_MAIN_MENU; the shop panel "ShopPanel" (ShopGui); the options panel "OptionsPanel" (OptionsGUI) of the main menu
    // with its popups "ResetConfirm" and "CreditsPopup" (ConfirmationPopupGUI).
    public static class MainMenuScene
    {
        public const float LevelSpacing = 160f, MapMargin = 200f;

        public static void Create()
        {
            LevelMainMenu world3d = Make.Object<LevelMainMenu>("LevelMainMenu");
            Machinery machinery = Machinery.Create(new Vector3(20f, 6f, -34f), world3d.transform);
            machinery.cameraController.enabled = false; // the attract coaster's camera stays put
            world3d.pathBuilder = machinery.pathBuilder;
            world3d.piecePlacing = machinery.piecePlacing;
            world3d.pathManager = machinery.pathsManager;
            world3d.vehicleController = machinery.vehicle;

            StateMainMenu mainMenu = Make.Object<StateMainMenu>("MainMenu");
            StateWorldMap worldMap = Make.Object<StateWorldMap>("WorldMap");

            mainMenu.world3d = world3d.gameObject;
            mainMenu.worldMapObj = worldMap.gameObject;
            Transform canvas = Make.Canvas("Canvas", mainMenu.transform).transform;
            Make.Button("Play", canvas, mainMenu.GoToPlayButton, 640, 300, 300, 120);
            Make.Button("Shop", canvas, mainMenu.OpenShopButton, 1180, 640, 120, 80);
            OptionsGUI options = Options(canvas, worldMap);
            Make.Button("Options", canvas, options.OpenOptions, 100, 640, 120, 80);
            mainMenu.fadeImage = Make.Fade(canvas);

            WorldMap(worldMap, mainMenu, world3d);
            worldMap.gameObject.SetActive(false);

            Shop();
        }

        static void WorldMap(StateWorldMap worldMap, StateMainMenu mainMenu, LevelMainMenu world3d)
        {
            worldMap.mainMenuObj = mainMenu.gameObject;
            worldMap.world3d = world3d;

            Canvas canvas = Make.Canvas("Canvas", worldMap.transform);
            Transform ui = canvas.transform;
            worldMap.dragMap = canvas.gameObject.AddComponent<DraggableMap>();
            RectTransform map = Make.Ui("Map", ui, 0, 0, 2 * MapMargin + (Player.levelsNum - 1) * LevelSpacing, Screen.height);
            worldMap.dragMap.map = map;
            worldMap.dragMap.friction = 100f;

            worldMap.levelButtons = new LevelButtonGUI[Player.levelsNum];
            for (int i = 0; i < Player.levelsNum; i++)
                worldMap.levelButtons[i] = LevelButton(i + 1, map, worldMap);

            int[] firstLevels = { 11, 21, 26, 31, 36 };
            worldMap.continentBlocks = new MapBlockGUI[4];
            for (int c = 0; c < 4; c++)
                worldMap.continentBlocks[c] = ContinentBlock(c + 1, firstLevels[c], firstLevels[c + 1] - firstLevels[c], map);

            Make.Button("Back", ui, worldMap.GoToMainMenu, 100, 640, 120, 80);
            Make.Button("Shop", ui, worldMap.OpenShopButton, 1180, 640, 120, 80);
            worldMap.totalStarsCollected = Make.Text("TotalStars", ui, "", 400, 660);
            worldMap.totalScore = Make.Text("TotalScore", ui, "", 880, 660);
            worldMap.lastLevelCrown = Make.Image("Crown", map, LevelX(Player.levelsNum), 560, 80, 80);
            worldMap.goldenCrownSprite = Make.Sprite("GoldenCrown");

            RectTransform endGame = Make.Image("EndGamePopup", ui, 640, 360, 700, 400, false).rectTransform;
            worldMap.endGamePopupAnim = Buttons.Panel(Make.Animator(endGame.gameObject));
            Make.Button("CloseEndGame", endGame, worldMap.CloseEndGamePopup, 0, -150);

            worldMap.fadeImage = Make.Fade(ui);
        }

        public static float LevelX(int level)
        {
            return MapMargin + (level - 1) * LevelSpacing;
        }

        // A level's button on the map, zig-zagging along it; a press is a touch on it (which the map reads as a
        // click rather than a drag), then the button's OnClick
        static LevelButtonGUI LevelButton(int level, Transform map, StateWorldMap worldMap)
        {
            string name = "Level_" + level.ToString("00");
            RectTransform rt = Make.Ui(name, map, LevelX(level), level % 2 == 0 ? 440 : 280, 120, 120);
            rt.gameObject.AddComponent<Image>();
            LevelButtonGUI button = rt.gameObject.AddComponent<LevelButtonGUI>();
            // The unlock clip's event, at its end, moves the map's animations on (StateWorldMap.NextAnimationsStep)
            Make.Animator(rt.gameObject).AddEvent("LevelButtonUnlock", 1f, "UnlockAnimationFinished");
            button.levelNumTxt = Make.Text("Number", rt, level.ToString());
            button.deactivatedNumTxt = Make.Text("LockedNumber", rt, level.ToString());
            button.starsCollectedTxt = Make.Text("Stars", rt, "", 0, -50);
            button.starsBar = Make.Image("StarsBar", rt, 0, -70, 100, 10);
            button.perfectBar = Make.Ui("Perfect", rt, 0, 70, 100, 20).gameObject;
            button.perfectTxt = Make.Text("PerfectText", button.perfectBar.transform, "PERFECT");
            Buttons.Add(rt.gameObject, button.Click);
            return button;
        }

        // The veil over a continent's levels until it is unlocked, with the stars still needed
        static MapBlockGUI ContinentBlock(int continent, int firstLevel, int levels, Transform map)
        {
            float width = levels * LevelSpacing;
            RectTransform rt = Make.Ui("Continent_" + continent, map, LevelX(firstLevel) - LevelSpacing * 0.5f + width * 0.5f, 360, width, Screen.height);
            rt.gameObject.AddComponent<Image>();
            MapBlockGUI block = rt.gameObject.AddComponent<MapBlockGUI>();
            // The unlock clip's event, at its end, unlocks the continent's first level next
            Buttons.Panel(Make.Animator(rt.gameObject), true).AddEvent("MapBlockUnlock", 1.5f, "FinishedUnlockingAnimation");
            RectTransform popup = Make.Ui("Popup", rt, 0, 0, 300, 200);
            block.popup = popup.gameObject;
            block.titleTxt = Make.Text("Title", popup, ((Continents)continent).ToString(), 0, 60);
            block.warningTxt = Make.Text("Warning", popup, "", 0, 0);
            block.starsNumTxt = Make.Text("Stars", popup, "", 0, -40);
            block.bar = Make.Image("Bar", popup, 0, -70, 200, 10);
            return block;
        }

        // The options (music, sounds, progress reset), opened from the main menu
        static OptionsGUI Options(Transform canvas, StateWorldMap worldMap)
        {
            RectTransform panel = Make.Image("OptionsPanel", canvas, 640, 360, 600, 500).rectTransform;
            OptionsGUI options = panel.gameObject.AddComponent<OptionsGUI>();
            options.anim = Buttons.Panel(Make.Animator(panel.gameObject));
            options.map = worldMap;
            options.musicToggle = Make.Toggle("Music", panel, 0, 120, isOn => options.ToggleMusic());
            options.sfxToggle = Make.Toggle("Sfx", panel, 0, 40, isOn => options.ToggleSfx());
            Make.Button("ResetProgress", panel, options.ResetGameProgress, 0, -40);
            Make.Button("Credits", panel, options.OpenCredits, 0, -100);
            Make.Button("CloseOptions", panel, options.CloseOptions, 0, -160);
            // The publisher's and the studio's links, and the game's page in each store
            Make.Button("DaltavikLink", panel, options.OpenDaltavikLink, -200, 200);
            Make.Button("TeldevioLink", panel, options.OpenTeldevioLink, 200, 200);
            AndroidURL android = Make.Image("AndroidStore", panel, -200, -200, 160, 80).gameObject.AddComponent<AndroidURL>();
            Buttons.Add(android.gameObject, android.OpenAndroidURL);
            iOSURL ios = Make.Image("iOSStore", panel, 200, -200, 160, 80).gameObject.AddComponent<iOSURL>();
            Buttons.Add(ios.gameObject, ios.OpenIOSURL);

            options.popup = Popup("ResetConfirm", canvas);
            options.popup.yesButt = Make.Button("Yes", options.popup.transform, options.popup.YesButton, -100, -80).gameObject;
            options.popup.noButt = Make.Button("No", options.popup.transform, options.popup.NoButton, 100, -80).gameObject;
            // The credits: their one button closes them and reopens the options (OpenCredits' callback)
            options.credits = Popup("CreditsPopup", canvas);
            options.credits.yesButt = Make.Button("CloseCredits", options.credits.transform, options.credits.YesButton, 0, -120).gameObject;

            panel.gameObject.SetActive(false);
            return options;
        }

        // A hidden ConfirmationPopupGUI with its message
        static ConfirmationPopupGUI Popup(string name, Transform canvas)
        {
            RectTransform rt = Make.Image(name, canvas, 640, 360, 500, 300, false).rectTransform;
            ConfirmationPopupGUI popup = rt.gameObject.AddComponent<ConfirmationPopupGUI>();
            popup.anim = Buttons.Panel(Make.Animator(rt.gameObject));
            popup.message = Make.Text("Message", rt, "", 0, 60);
            return popup;
        }

        // The shop (ShopGui): OpenShop moves it into the canvas of the state that opens it; public so that the game
        // scene can make its own (GameGUI opens it from the hint button)
        public static void Shop()
        {
            RectTransform panel = Make.Image("ShopPanel", null, 640, 360, 800, 500).rectTransform;
            ShopGui shop = panel.gameObject.AddComponent<ShopGui>();
            shop.anim = Buttons.Panel(Make.Animator(panel.gameObject));
            shop.inactiveButton = Make.Sprite("ButtonInactive");

            Button watch = Make.Button("WatchAd", panel, shop.WatchAdButton, -250, 0);
            shop.watchAdButton = watch.GetComponent<Image>();
            shop.timerTooltip = Make.Ui("TimerTooltip", watch.transform, 0, 80, 200, 40).gameObject;
            shop.timerTooltipText = Make.Text("TimerText", shop.timerTooltip.transform);

            shop.price20 = Make.Text("Price", Make.Button("BuyHints20", panel, shop.BuySmallHintPackButton, 0, 0).transform);
            shop.price40 = Make.Text("Price", Make.Button("BuyHints40", panel, shop.BuyBigHintPackButton, 250, 0).transform);
            shop.priceAds = Make.Text("Price", Make.Button("BuyRemoveAds", panel, shop.BuyRemoveAdsButton, 0, -150).transform);
            shop.buttonBuyAds = shop.priceAds.transform.parent.gameObject;
            shop.removeAdsOwned = Make.Ui("RemoveAdsOwned", panel, 0, -150, 160, 80).gameObject;
            Make.Button("CloseShop", panel, shop.CloseShopButton, 350, 200, 80, 80);
        }
    }
}
