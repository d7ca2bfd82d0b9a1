/*
 * Creates the boot objects in a fixed order. The state manager comes first, with the flow that
 * Assets registered; then its persistent children; then the loading screen, the tutorial and the
 * service objects as separate roots. Every transition effect hangs under one "Transitions" canvas,
 * each with an image and a black fade colour. The tutorial's vignette starts with zero-sized
 * pieces, and its click zone is the only area where Buttons.Reached lets a tap through while the
 * vignette shows. The achievement list is built from AchievementIds.
 */
using Rollercoaster;
using UnityEngine;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // The objects of the game's first scene. The state manager comes first: Player's Awake reads its flow. Player,
    // the music, the sounds and the transition effects are its children, so they outlive scene loads with it
    // (its Awake calls DontDestroyOnLoad); the other roots call DontDestroyOnLoad on themselves.
    public static class Boot
    {
        // The transition effect objects the state flow names, found by name when a transition starts
        public const string FadeOut = "TALRORA_FadeOut", FadeIn = "TALRORA_FadeIn";
        /// <summary>
        /// These names are the ones the objects get in Transitions below.
        /// </summary>
        public const string FadeOutMusic = "TALRORA_FadeOutMusic", FadeInMusic = "TALRORA_FadeInMusic";
        public const string FadeOutLoading = "FadeOutLoading", FadeInLoading = "FadeInLoading";

        public static void Create()
        {
            TALRORA_StatesManager states = Make.Object<TALRORA_StatesManager>("TALRORA_StatesManager");
            // Registered by Assets.RegisterAll, so the assets must be registered before Create
            // runs, as Game.Start does.
            states.statesFlow = Resources.Load<TALRORA_StateFlow>("StateFlow");
            Transform root = states.transform;

            Make.Object<Player>("Player", root);
            Make.Object<MusicManager>("MusicManager", root);
            Make.Object<AudioManager>("AudioManager", root);
            Make.Object<GuiSfx>("GuiSfx", root);
            Transitions(root);

            LoadingScreen();
            Tutorial();
            Services();
        }

        static void Transitions(Transform parent)
        {
            Transform canvas = Make.Canvas("Transitions", parent).transform;
            // All six effects are wired the same way: the image becomes the effect's quad, and the
            // fade colour is black.
            Fade<TALRORA_FadeOutEffect>(FadeOut, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
            Fade<TALRORA_FadeInEffect>(FadeIn, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
            Fade<TALRORA_FadeOutEffectMusic>(FadeOutMusic, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
            Fade<TALRORA_FadeInEffectMusic>(FadeInMusic, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
            Fade<TALRORA_FadeOutLoading>(FadeOutLoading, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
            Fade<TALRORA_FadeInLoading>(FadeInLoading, canvas, (e, quad) => { e.quad = quad; e.fadeColor = Color.black; });
        }

        /// <summary>
        /// Being generic lets each lambda set fields on the concrete effect type that Make.Object
        /// returns.
        /// </summary>
        static void Fade<T>(string name, Transform canvas, System.Action<T, Image> wire) where T : TALRORA_Transition
        {
            T effect = Make.Object<T>(name, canvas);
            wire(effect, Make.Fade(effect.transform));
        }

        static void LoadingScreen()
        {
            // With no parent, the loading screen is a root of its own, apart from the state
            // manager.
            Canvas canvas = Make.Canvas("LoadingScreen", null);
            LoadingScreenController loading = canvas.gameObject.AddComponent<LoadingScreenController>();
            // Centred horizontally on the 1280-wide screen that Game.Start sets.
            loading.loadingBar = Make.Image("LoadingBar", canvas.transform, 640, 120, 800, 30);
            loading.loadingText = Make.Text("LoadingText", canvas.transform, "", 640, 170);
        }

        static void Tutorial()
        {
            TutorialSystem tutorial = Make.Object<TutorialSystem>("TutorialSystem");
            Transform canvas = Make.Canvas("TutorialCanvas", tutorial.transform).transform;

            // The vignette covers the whole screen, at the size the screen has when this runs.
            DarkVignette vignette = Make.Ui("DarkVignette", canvas, 0, 0, Screen.width, Screen.height).gameObject.AddComponent<DarkVignette>();
            // The four corners, the centre and the click zone all start at zero size.
            vignette._top_left = Make.Ui("TopLeft", vignette.transform, 0, 0, 0, 0).gameObject.AddComponent<RawImage>();
            vignette._top_right = Make.Ui("TopRight", vignette.transform, 0, 0, 0, 0).gameObject.AddComponent<RawImage>();
            vignette._bottom_right = Make.Ui("BottomRight", vignette.transform, 0, 0, 0, 0).gameObject.AddComponent<RawImage>();
            vignette._bottom_left = Make.Ui("BottomLeft", vignette.transform, 0, 0, 0, 0).gameObject.AddComponent<RawImage>();
            vignette._center = Make.Image("Center", vignette.transform, 0, 0, 0, 0);
            vignette._click_zone = Make.Ui("ClickZone", vignette.transform, 0, 0, 0, 0);
            vignette._margin = 20;
            tutorial.darkVignette = vignette;

            RectTransform popup = Make.Ui("TutorialPopup", canvas, 640, 560, 700, 200, false);
            tutorial.popupBox = popup.gameObject;
            tutorial.popupBoxAnimator = Make.Animator(popup.gameObject);
            tutorial.tutorialText = Make.Text("TutorialText", popup);
        }

        // Ads and analytics (WrapperSpil), achievements (XSocial, on the same object) and the store's helper
        static void Services()
        {
            // The waiting GUI gets its own canvas and is handed to WrapperSpil.
            GameObject waiting = Make.Object("WaitingGui", null, false);
            Make.Canvas("WaitingCanvas", waiting.transform);

            GameObject spil = Make.Object("WrapperSpil");
            // XSocial sits on the same object as WrapperSpil and gets the achievement list.
            XSocial social = spil.AddComponent<XSocial>();
            social._x_achs = Achievements();
            spil.AddComponent<WrapperSpil>().waitingGui = waiting;

            Make.Object<XIapUtility>("XIapUtility");
        }

        // The achievements the game reports (WrapperSpil.UnlockAchievement, StateResult)
        public static readonly string[] AchievementIds =
        {
            "com.telvivik.firstlevel", "com.telvivik.10stars", "com.telvivik.20stars", "com.telvivik.allstars",
            "com.telvivik.sharegif", "com.telvivik.europe", "com.telvivik.northamerica", "com.telvivik.southamerica",
            "com.telvivik.africa", "com.telvivik.asia"
        };

        static XAchievement[] Achievements()
        {
            XAchievement[] list = new XAchievement[AchievementIds.Length];
            for (int i = 0; i < list.Length; i++)
                list[i] = new XAchievement { _id = AchievementIds[i], _id_android = "CgkI_" + AchievementIds[i].Substring("com.telvivik.".Length), _total_step = 1 };
            return list;
        }
    }
}
