using Rollercoaster;
using UnityEngine;
using UnityEngine.Purchasing;

namespace RollerCoaster.Host
{
    // What the game loads with Resources.Load: the state flow, the special pieces, the levels, and blank
    // placeholders for the sounds, icons and prefabs the code loads by path
    public static class Assets
    {
        static bool registered;

        // The sound effects GuiSfx and VehicleFX load from Audio/SFX/
        public static readonly string[] SoundEffects =
        {
            "Button", "cancel", "Error", "Flip", "Build_Rail_01", "Build_Rail_02", "Build_Special_01", "Build_Special_02",
            "Star_collected_01", "Star_collected_02", "Star_collected_03", "Star_Perfect", "Button_Cart",
            "Jingle_Lose", "Jingle_Win", "Jingle_Perfect", "Hint_on_screen", "Unlock_Level", "Unlock_Continent",
            "Cart_Start", "Cart_Run", "Cart_Crash", "Cart_Fly", "Landing",
            "Men_yell_01", "Men_yell_02", "Men_yell_03", "Men_yell_04", "Men_yell_05", "Men_yell_06", "Men_yell_07",
            "Men_die_01", "Men_die_02", "Men_die_03", "Men_Boohh_01", "Men_Boohh_02", "Men_Boohh_03"
        };

        // Once a process: the assets are read-only data, the same for every start
        public static void RegisterAll()
        {
            if (registered)
                return;
            registered = true;

            JsonFields.LoadAsset<TALRORA_StateFlow>("StateFlow");
            Pieces.Register();
            Levels.Register();

            Clip("Audio/Music/music_main_menu");
            foreach (string name in SoundEffects)
                Clip("Audio/SFX/" + name);

            // The big icon of each piece, which the unlock popup loads by the name of the piece's palette image
            foreach (Object o in Resources.LoadAll("SpecialPieces", typeof(SerializableSpecialPiece)))
            {
                GameObject piece = ((SerializableSpecialPiece)o).ObjectToInstantiate;
                RCElementBehaviour behaviour = piece != null ? piece.GetComponentInChildren<RCElementBehaviour>() : null;
                if (behaviour != null && behaviour.guiImg != null && Resources.Load<Sprite>("_TMP/IconsPiecesBig/" + behaviour.guiImg.name) == null)
                    Resources.Register("_TMP/IconsPiecesBig/" + behaviour.guiImg.name, Make.Sprite(behaviour.guiImg.name));
            }

            TutorialPointer();
            Store();
        }

        static void Clip(string path)
        {
            Resources.Register(path, Make.Clip(path.Substring(path.LastIndexOf('/') + 1)));
        }

        // The hand that points the tutorial's way (TutorialSystem.Start instantiates it)
        static void TutorialPointer()
        {
            GameObject pointer = Make.Prefab("tutorialPointer");
            pointer.AddComponent<RectTransform>();
            TutorialPointer hand = pointer.AddComponent<TutorialPointer>();
            hand.animator = Make.Animator(pointer);
            Resources.Register("Tutorial/tutorialPointer", pointer);
        }

        // The store's products (XIapManager loads "XIAP"): two hint packs and the removal of ads
        static void Store()
        {
            IAPScriptable iap = new IAPScriptable();
            iap.name = "XIAP";
            iap.id_iap_manager = "RollerCoaster";
            iap.xiap_element = new[]
            {
                new XIapElement { _id = "Hints_20", _type = ProductType.Consumable, _sim_price = "0.99$" },
                new XIapElement { _id = "Hints_40", _type = ProductType.Consumable, _sim_price = "1.99$" },
                new XIapElement { _id = "Disable_ADS", _type = ProductType.NonConsumable, _sim_price = "2.99$" },
            };
            Resources.Register("XIAP", iap);
        }
    }
}
