/*
 * Main menu state that shows the 3D world on entry, hides the fade overlay and world map once
 * active, and handles the play and shop buttons.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class StateMainMenu : TALRORA_State
    {

        public UnityEngine.UI.Image fadeImage = null;
        public GameObject worldMapObj;
        public GameObject world3d;

        public override void OnEnterState(TALRORA_TransitionParameters parameters)
        {
            world3d.SetActive(true);
        }

        public override void OnActiveState()
        {
            fadeImage.gameObject.SetActive(false);
            worldMapObj.gameObject.SetActive(false);
        }

        public void GoToPlayButton()
        {
            GuiSfx.PlayButtonSfx();
            TALRORA_StatesManager.instance.StartTransition("MainMenuToWorldMap");
        }

        public void OpenShopButton()
        {
            GuiSfx.PlayButtonSfx();
            // Requires a Canvas on this object or a child; the first one found hosts the shop.
            ShopGui.OpenShop(GetComponentInChildren<Canvas>().gameObject);
        }
    }
}
