using System.Collections.Generic;
using Rollercoaster;
using UnityEngine;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // The scene "Game", which holds two states of the flow (found by their root names):
    // - "Game" (StateGame, state 1): the level's editing GUI (GameGUI) on its canvas — buttons Play (start the run),
    //   Stop, DrawMode (draw rails), Delete, Undo, HintButton, Options, FirstPerson / NormalCamera, and the palette
    //   "Pieces" (RCElementsScrollView + RCElementsDB, items named after their pieces) with ScrollUp, ScrollDown and
    //   the toggle Flip; the unlock popup "UnlockPopup" (UnlockPopupGui, button ClosePopup); the options panel
    //   "OptionsPanel" (OptionsGUI: Music, Sfx, ResetLevel, QuitToMap, CloseOptions);
    // - "Result" (StateResult, state 2, inactive until entered): its panel, with the buttons Retry and Continue;
    // the machinery (camera with CameraController, GridRender, PathBuilder, SpecialPiecePlacing and HintSystem,
    // PathsManager, the vehicle with its carts and the parachute), "LevelLoader", the GIF recorder and the shop
    // "ShopPanel" (MainMenuScene.Shop).
    // The tutorial finds DrawMode, Play and HintButton, the palette's Loop and "180° Curve", and TutorialTarget01/02 by name.
    public static class GameScene
    {
        // The palette's width in reference pixels: StateGame keeps the camera's left limit clear of it
        public const int PaletteWidth = 160;

        public static void Create()
        {
            Machinery machinery = Machinery.Create(new Vector3(16f, 5f, -15f));
            HintSystem hints = machinery.camera.gameObject.AddComponent<HintSystem>();
            hints.pathGenerator = machinery.generator.binaries.GetComponent<PathGenerator>();

            LevelLoader loader = Make.Object<LevelLoader>("LevelLoader");
            loader.hintSystem = hints;
            loader.pathGenerators = machinery.pathsManager.gameObject;

            GIFRecorder recorder = Make.Object<GIFRecorder>("GIFRecorder");

            StateGame game = Make.Object<StateGame>("Game");
            game.pathBuilder = machinery.pathBuilder;
            game.piecePlacing = machinery.piecePlacing;
            game.pathManager = machinery.pathsManager;
            game.levelLoader = loader;
            game.gridRender = machinery.gridRender;
            game.cameraController = machinery.cameraController;
            game.vehicleController = machinery.vehicle;
            game.recorder = recorder;
            game.limitClickSX = PaletteWidth;
            game.parachute = Parachute(machinery.vehicle.transform);

            Gui(game, machinery);
            MainMenuScene.Shop(); // the hint button opens it when no hint is left

            Result(recorder);

            // The marks the tutorials of levels 3-5 point at in the world (TutorialStep finds them by name): where the
            // loop (3) and the 180° curve (4) are dropped and where a hint is tried (5); where the curve is moved (4)
            Make.Placed("TutorialTarget01", null, new Vector3(12f, 7f, 0f));
            Make.Placed("TutorialTarget02", null, new Vector3(18f, 8f, 0f));
        }

        // The parachute the cart opens when it takes one (StateGame.PickUpParachute)
        static GameObject Parachute(Transform vehicle)
        {
            GameObject parachute = Make.Placed("Parachute", vehicle, new Vector3(0f, 2f, 0f));
            Make.Animator(Make.Object("Canopy", parachute.transform));
            return parachute;
        }

        static void Gui(StateGame game, Machinery machinery)
        {
            GameGUI gui = Make.Object<GameGUI>("GameGUI", game.transform);
            game.gui = gui;
            gui.stateGame = game;
            gui.pathBuilder = machinery.pathBuilder;
            gui.selectedButtonImg = Make.Sprite("ButtonSelected");
            gui.hintDuration = 5f;
            gui.timeLimitForTap = 0.25f;
            gui.timeForLongTap = 0.6f;
            gui.dragLimitForTap = 15f;

            Canvas canvas = Make.Canvas("Canvas", gui.transform);
            Transform ui = canvas.transform;
            game.canvasScaler = canvas.GetComponent<CanvasScaler>();
            gui.guiAnimator = Make.Animator(canvas.gameObject);

            RectTransform pieces = Palette(game, machinery, ui);
            gui.piecesPanel = pieces.gameObject;
            RectTransform topBar = TopBar(gui, ui);
            RectTransform tools = Tools(gui, ui);
            gui.notInteractiveAreas = new[] { pieces, topBar, tools };

            RectTransform message = Make.Ui("TextMessage", ui, 640, 560, 600, 60);
            gui.textMessageAnimator = Make.Animator(message.gameObject);
            gui.textMessageTxt = message.gameObject.AddComponent<Text>();

            RectTransform tooltip = Make.Ui("HintTooltip", ui, 1000, 220, 300, 80);
            gui.hintTooltipAnimator = Make.Animator(tooltip.gameObject);
            gui.hintTooltipText = tooltip.gameObject.AddComponent<Text>();

            OptionsGUI options = Options(gui, game.scrollView, ui);
            gui.options = options;
            Make.Button("Options", tools, gui.OptionsButton, 0, 280, 100, 80);

            UnlockPopup(ui);

            game.fadeImage = Make.Fade(ui);
        }

        // Budget and stars at the top
        static RectTransform TopBar(GameGUI gui, Transform ui)
        {
            RectTransform bar = Make.Ui("TopBar", ui, 640, 680, 1280, 80);

            RectTransform budget = Make.Ui("Budget", bar, -300, 0, 400, 60);
            gui.budgetBarAnimator = Make.Animator(budget.gameObject);
            gui.budgetTxt = Text("BudgetText", budget, 0, 10, 200, 30);
            gui.budgetBar = Make.Image("BudgetBar", budget, 0, -20, 360, 12);

            RectTransform stars = Make.Ui("Stars", bar, 250, 0, 400, 60);
            gui.collectedStarsTxt = Text("StarsCollected", stars, -100, 10, 150, 30);
            gui.minimumStarsTxt = Text("MinimumStars", stars, 100, 10, 150, 30);
            gui.starsCollectedBar = Make.Image("StarsBar", stars, 0, -20, 360, 12);
            gui.minimumStarsTagImg = Make.Image("MinimumStarsTag", stars, 0, -20, 20, 30);
            gui.minimumStarsTagTxt = Text("MinimumStarsTagText", gui.minimumStarsTagImg.transform, 0, 20, 20, 20);
            return bar;
        }

        // The editing tools down the right side; Options sits at their top
        static RectTransform Tools(GameGUI gui, Transform ui)
        {
            RectTransform tools = Make.Ui("Tools", ui, 1210, 330, 120, 640);
            gui.drawRailButton = Make.Button("DrawMode", tools, () => gui.SetEditingModeButton(1), 0, 180, 100, 80).GetComponent<Image>();
            gui.deleteButton = Make.Button("Delete", tools, () => gui.SetEditingModeButton(2), 0, 90, 100, 80).GetComponent<Image>();
            Make.Button("Undo", tools, gui.UndoButton, 0, 0, 100, 80);
            gui.hintButton = Make.Button("HintButton", tools, () => gui.SetEditingModeButton(3), 0, -90, 100, 80).GetComponent<Image>();
            gui.hintsAvailableNumTxt = Text("HintsAvailable", gui.hintButton.transform, 30, 30, 30, 20);

            gui.startButton = Make.Button("Play", tools, gui.StartRunButton, 0, -240, 110, 100).gameObject;
            gui.stopButton = Make.Button("Stop", tools, gui.StopRunButton, 0, -240, 110, 100).gameObject;
            gui.stopButton.SetActive(false);
            // In the normal view the button switches to the first person view; in that view, the other switches back
            gui.normalCamButton = Make.Button("FirstPerson", ui, () => gui.SetFirstPersonCameraButton(true), 1080, 90, 100, 80).gameObject;
            gui.firstPersonCamButton = Make.Button("NormalCamera", ui, () => gui.SetFirstPersonCameraButton(false), 1080, 90, 100, 80).gameObject;
            gui.firstPersonCamButton.SetActive(false);
            return tools;
        }

        static Text Text(string name, Transform parent, float x, float y, float width, float height)
        {
            Text text = Make.Text(name, parent, "", x, y);
            text.rectTransform.sizeDelta = new Vector2(width, height);
            return text;
        }

        // The special pieces' palette on the left: the pieces unlocked, in two columns so that all ten show (the
        // stand-in's ScrollRect does not scroll), each dragged out to the right to place one (RCElementsScrollView,
        // filled by RCElementsDB from "SpecialPieces")
        static RectTransform Palette(StateGame game, Machinery machinery, Transform ui)
        {
            RectTransform pieces = Make.Ui("Pieces", ui, PaletteWidth * 0.5f, 330, PaletteWidth, 620);

            // The list's content hangs from the list's top left corner
            RectTransform view = Make.Ui("PiecesList", pieces, 0, 30, PaletteWidth, 460);
            view.gameObject.AddComponent<ScrollRect>().content = Make.Ui("Content", view, -PaletteWidth * 0.5f, 230, PaletteWidth, 460);
            RCElementsScrollView scrollView = view.gameObject.AddComponent<RCElementsScrollView>();
            scrollView.type = ScrollView.TYPE.VERTICAL;
            scrollView.value = 2;
            scrollView.horizontalMargin = 5f;
            scrollView.horizontalSpace = 6f;
            scrollView.verticalMargin = 5f;
            scrollView.verticalSpace = 8f;
            scrollView.itemPrefab = PaletteItem();
            scrollView.timeDrag = 0.3f;
            scrollView.limitDrag = 10f;
            scrollView.speedLerp = 1000f;
            game.scrollView = scrollView;

            RCElementsDB db = view.gameObject.AddComponent<RCElementsDB>();
            db.specialPiecePlacing = machinery.piecePlacing;
            db.elementsScrollView = scrollView;
            db.resourcePathSpecialElements = Pieces.Folder;
            game.dbSpecialSpieces = db;

            GameGUI gui = game.gui;
            Make.Button("ScrollUp", pieces, () => gui.ScrollPiecesButton(true), 0, 280, 140, 40);
            Make.Button("ScrollDown", pieces, () => gui.ScrollPiecesButton(false), 0, -225, 140, 40);
            Make.Toggle("Flip", pieces, 0, -275, isOn => game.ChangeFlipMode(isOn), false);
            return pieces;
        }

        // A palette entry: its background, the piece's icon and its cost, all inside the entry's rect
        static GameObject palettePrefab;

        static GameObject PaletteItem()
        {
            if (palettePrefab != null)
                return palettePrefab;
            palettePrefab = Make.Prefab("PieceItem");
            RectTransform rt = palettePrefab.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(72, 80);
            RCElementViewItem item = palettePrefab.AddComponent<RCElementViewItem>();
            item.bkg = palettePrefab.AddComponent<Image>();
            item.image = Make.Image("Icon", rt, 0, 10, 60, 50);
            item.cost = Text("Cost", rt, 0, -28, 60, 20);
            item.selectedImg = Make.Sprite("PieceSelected");
            return palettePrefab;
        }

        // The options in game: music, sounds, restart the level, quit to the map
        static OptionsGUI Options(GameGUI gui, RCElementsScrollView scrollView, Transform ui)
        {
            RectTransform panel = Make.Image("OptionsPanel", ui, 640, 360, 600, 500).rectTransform;
            OptionsGUI options = panel.gameObject.AddComponent<OptionsGUI>();
            options.anim = Buttons.Panel(Make.Animator(panel.gameObject));
            options.gui = gui;
            options.scrollView = scrollView;
            options.musicToggle = Make.Toggle("Music", panel, 0, 160, isOn => options.ToggleMusic());
            options.sfxToggle = Make.Toggle("Sfx", panel, 0, 80, isOn => options.ToggleSfx());
            Make.Button("ResetLevel", panel, options.ResetLevelButton, 0, 0);
            Make.Button("QuitToMap", panel, options.QuitToMapButton, 0, -80);
            Make.Button("CloseOptions", panel, options.CloseOptions, 0, -180);
            panel.gameObject.SetActive(false);
            return options;
        }

        // The popup that shows a piece unlocked at this level (its Awake hides it)
        static void UnlockPopup(Transform ui)
        {
            RectTransform panel = Make.Image("UnlockPopup", ui, 640, 360, 600, 400).rectTransform;
            UnlockPopupGui popup = panel.gameObject.AddComponent<UnlockPopupGui>();
            popup.anim = Buttons.Panel(Make.Animator(panel.gameObject));
            popup.pieceImg = Make.Image("PieceImage", panel, 0, 60, 200, 200);
            popup.txt = Text("Text", panel, 0, -80, 500, 80);
            Make.Button("ClosePopup", panel, popup.ClosePopup, 0, -160);
        }

        // The result state: titles, the stars and budget bars, the score, the win and lose buttons; its camera takes
        // the game camera's place
        static void Result(GIFRecorder recorder)
        {
            StateResult result = Make.Object<StateResult>("Result");
            result.gifRecorder = recorder;
            result.camera = Make.Object("ResultCamera", result.transform).AddComponent<Camera>();

            Canvas canvas = Make.Canvas("Canvas", result.transform);
            Transform ui = canvas.transform;
            RectTransform panel = Make.Image("ResultPanel", ui, 640, 360, Screen.width, Screen.height).rectTransform;
            // The result's clips drain the stars bar, then the budget bar, into the score (their events call StateResult)
            result.animator = Make.Animator(result.gameObject);
            foreach (string clip in new[] { "EndResultAnimation", "EndResultAnimationPerfect" })
            {
                result.animator.AddEvent(clip, 1f, "StartDrainStarsBar");
                result.animator.AddEvent(clip, 2f, "EndDrainStarsBar");
                result.animator.AddEvent(clip, 2.5f, "StartDrainBudgetBar");
                result.animator.AddEvent(clip, 3.5f, "EndDrainBudgetBar");
            }
            result.lightRays = Make.Image("LightRays", panel, 0, 0, 900, 600);
            result.titleText = Text("Title", panel, 0, 250, 600, 60);
            result.resultText = Text("ResultText", panel, 0, 190, 600, 40);
            result.failHTML5 = Text("FailHTML5", panel, 0, 140, 600, 40);

            result.starsBarObject = Make.Ui("StarsBar", panel, 0, 80, 600, 60).gameObject;
            Transform stars = result.starsBarObject.transform;
            result.starsBarImg = Make.Image("Bar", stars, 0, 0, 500, 20);
            result.starsCollectedNumTxt = Text("StarsCollected", stars, 0, 20, 200, 30);
            result.starsMinimumTagImg = Make.Image("MinimumStarsTag", stars, 0, 0, 20, 30);
            result.starsMinimumTagTxt = Text("MinimumStarsTagText", result.starsMinimumTagImg.transform, 0, 20, 20, 20);

            result.budgetObj = Make.Ui("Budget", panel, 0, 0, 600, 60).gameObject;
            result.budgetBarImg = Make.Image("Bar", result.budgetObj.transform, 0, 0, 500, 20);
            result.budgetNumTxt = Text("BudgetText", result.budgetObj.transform, 0, 20, 200, 30);

            result.scoreNumTxt = Text("Score", panel, 0, -70, 300, 40);
            result.finalScoreTxt = Text("FinalScore", panel, 0, -110, 300, 40);
            result.newRecordAnim = Make.Animator(Make.Ui("NewRecord", panel, 250, -90, 150, 60).gameObject);

            result.gifContainer = Make.Ui("Gif", panel, 0, 0, 400, 300).gameObject;
            result.shareButtonFB = Make.Image("ShareFacebook", result.gifContainer.transform, -100, -120, 80, 60).gameObject;
            result.shareButtonTW = Make.Image("ShareTwitter", result.gifContainer.transform, 100, -120, 80, 60).gameObject;
            RectTransform share = Make.Ui("ShareText", result.gifContainer.transform, 0, 120, 300, 40);
            result.shareTxt = share.gameObject.AddComponent<Text>();
            result.shareTxtAnim = Make.Animator(share.gameObject);
            result.getOnMobileButtons = Make.Ui("GetOnMobile", panel, 0, -200, 400, 60).gameObject;

            result.winButtons = Make.Ui("WinButtons", panel, 0, -240, 600, 80).gameObject;
            Make.Button("Retry", result.winButtons.transform, result.Retry, -150, 0);
            Make.Button("Continue", result.winButtons.transform, result.Continue, 150, 0);
            result.loseButtons = Make.Ui("LoseButtons", panel, 0, -240, 600, 80).gameObject;
            Make.Button("Retry", result.loseButtons.transform, result.Retry, -150, 0);
            Make.Button("Continue", result.loseButtons.transform, result.Continue, 150, 0);

            result.sfxStarsBar = Make.Clip("StarsBar");
            result.sfxStarsBarEnd = Make.Clip("StarsBarEnd");
            result.sfxBudgetBar = Make.Clip("BudgetBar");
            result.sfxBudgetBarEnd = Make.Clip("BudgetBarEnd");

            result.fadeImage = Make.Fade(ui);
            result.gameObject.SetActive(false);
        }

        // What `state` prints in game: the level, its budget and stars, the editing mode, the environment, the
        // paths (index, first -> last point, the ids of their parts), the pieces placed, the palette and the camera
        public static void Describe(System.Text.StringBuilder text)
        {
            GameGUI gui = UnityEngine.Object.FindObjectOfType<GameGUI>();
            Level level = gui != null ? gui.currentLevel : null;
            if (level == null)
                return;
            string mode = gui.drawRailButton.overrideSprite == gui.selectedButtonImg ? "draw rail"
                : gui.deleteButton.overrideSprite == gui.selectedButtonImg ? "delete"
                : gui.hintButton.overrideSprite == gui.selectedButtonImg ? "hint" : "camera";
            text.AppendLine("level " + level.idx + ": budget " + level.BudgetSpent(0) + " spent, " + (level.budget - level.BudgetSpent(0)) + " left of " + level.budget
                + ", stars " + level.StarsCollected() + "/" + level.starsAvailable + " (" + level.starsRequired + " needed), mode " + mode);
            if (gui.stateGame.hintVisible)
                text.AppendLine("hint: the solution shown around " + GameObject.Find("HintQuad").transform.position);
            if (gui.hintTooltipAnimator.lastPlayed == "OpenHintTooltip")
                text.AppendLine("hint tooltip: " + gui.hintTooltipText.text);
            Environment environment = UnityEngine.Object.FindObjectOfType<Environment>();
            if (environment != null)
                text.AppendLine("environment " + environment.GetType().Name + ": "
                    + (environment.transform.FindChild("CONTAINER")?.childCount ?? 0) + " pieces of scenery, music " + environment.music.name);
            List<BezierRailPath> paths = PathsManager.instance.paths;
            for (int i = 0; i < paths.Count; i++)
            {
                List<int> parts = new List<int>();
                for (int p = 0; p < paths[i].Count(); p++)
                    if (!parts.Contains((int)paths[i].GetData(p).w))
                        parts.Add((int)paths[i].GetData(p).w);
                text.AppendLine("path " + i + ": " + paths[i].FirstPosition(0) + " -> " + paths[i].LastPosition(0) + ", parts " + string.Join(" ", parts));
            }
            foreach (Transform piece in level.prefabContainer.transform)
                text.AppendLine("piece " + piece.name + " at " + piece.position + (Flipped(piece) ? " flipped" : ""));
            RCElementViewItem[] items = gui.piecesPanel.GetComponentsInChildren<RCElementViewItem>();
            if (items.Length > 0)
            {
                List<string> names = new List<string>();
                foreach (RCElementViewItem item in items)
                    names.Add(item.name + " " + item.costNum + (item.affordable ? "" : " (too dear)"));
                text.AppendLine("palette: " + string.Join(", ", names));
            }
            if (UnlockPopupGui.IsOpen())
                text.AppendLine("unlock popup: " + UnlockPopupGui.instance.txt.text.Replace("\n", " "));
            CameraController camera = gui.stateGame.cameraController;
            text.AppendLine("camera at " + camera.transform.position + (camera.IsAnimationRunning ? " (flyover)" : ""));
            RunAndResult(text, gui);
        }

        // The run: the vehicle's place, speed and state, the parachute it holds, the last message the game showed; the result
        // screen: won or lost, its title and text, the score shown and the level's best score
        static void RunAndResult(System.Text.StringBuilder text, GameGUI gui)
        {
            VehicleController vehicle = gui.stateGame.vehicleController;
            if (gui.stopButton.activeInHierarchy && vehicle.gameObject.activeSelf)
            {
                float speed = vehicle.GetCurrentState() is FreeFallVechicleState ? vehicle.GetComponent<Rigidbody>().velocity.magnitude : vehicle.Speed();
                text.AppendLine("run: vehicle at " + vehicle.transform.position + " speed " + speed.ToString("0.0") + " (" + vehicle.GetCurrentState().GetType().Name + ")"
                    + (gui.stateGame.parachute.activeSelf ? ", parachute open" : "")
                    + (gui.textMessageAnimator.lastPlayed == "TextMessageAppears" ? ", last message " + gui.textMessageTxt.text : ""));
            }
            StateResult result = UnityEngine.Object.FindObjectOfType<StateResult>();
            if (result == null)
                return;
            string score = result.scoreNumTxt.gameObject.activeSelf ? ", score " + result.scoreNumTxt.text : "";
            text.AppendLine("result: " + (result.winButtons.activeSelf ? "won" : "lost") + ", " + result.titleText.text
                + (result.resultText.gameObject.activeSelf ? " " + result.resultText.text.Replace("\n", " ") : "") + score
                + ", best " + Player.instance.maxScoreInLevels[gui.currentLevel.idx - 1]);
        }

        // A flipped piece has its leaves mirrored (SpecialPiecePlacing.FlipAllChild)
        static bool Flipped(Transform piece)
        {
            Transform leaf = piece;
            while (leaf.childCount > 0)
                leaf = leaf.GetChild(0);
            return leaf != piece && leaf.localScale.x < 0f;
        }
    }
}
