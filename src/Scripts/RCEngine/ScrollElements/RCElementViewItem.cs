/*
 * One entry in the piece list. AssignLogic reads the cost, icon and name from the piece prefab's
 * RCElementBehaviour. The scroll view then drives the item through SetAffordability, SetSelected
 * and CheckInitialTouch. SpawnPiece passes the piece and the current flip mode to the element's
 * placement object, then switches the GUI to camera-drag editing. OnClick does nothing, because
 * touches are handled by the scroll view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rollercoaster
{
    public class RCElementViewItem : ScrollViewItem
    {
        public Image bkg;
        public Image image;
        public Text cost;
        public Sprite selectedImg;
        public int costNum;
        
        /// <summary>
        /// Set by AssignLogic, which must run before SpawnPiece.
        /// </summary>
        RCElementPOD element;
        bool flipMode;
        private GameGUI gui;

        public bool affordable = true;

        void Awake()
        {
            gui = GameObject.FindObjectOfType<GameGUI>();
        }

        protected override void OnClick(ScrollView sv)
        {
        }

        public override void AssignLogic(object obj)
        {
            RCElementPOD pod = obj as RCElementPOD;
            element = pod;
            SerializableSpecialPiece ssp = element.resource as SerializableSpecialPiece;
            RCElementBehaviour behaviour = ssp.ObjectToInstantiate.GetComponentInChildren<RCElementBehaviour>();
            // Without a behaviour, the labels keep what they had and costNum keeps its previous
            // value.
            if (behaviour != null)
            {
                costNum = behaviour.cost;
                cost.text = behaviour.cost.ToString();
                image.sprite = behaviour.guiImg;
                image.SetNativeSize();
                // The icon is shown at half its native size.
                image.transform.localScale = Vector3.one * 0.5f;
                gameObject.name = behaviour.pieceName;
            }
        }

        public void SpawnPiece()
        {
            SerializableSpecialPiece ssp = element.resource as SerializableSpecialPiece;
            if (ssp != null)
            {
                element.specialPiecePlacing.AddPieceToLevel(ssp, flipMode, StateGame.validDrawArea);
                // Without a GameGUI the piece is still placed, but the editing mode stays as it
                // is.
                if (gui == null) return;
                gui.SetEditingMode(GameGUI.EditingMode.CAMERA_DRAG);
                gui.stateGame.cameraController.dragOneTouch = false;
            }
        }

        public void SetAffordability(bool isAffordable)
        {
            affordable = isAffordable;
            Color c = Color.white;
            // Unaffordable items show a grey icon and a half-transparent white cost.
            c.a = 0.5f;

            if (isAffordable)
            {
                image.color = Color.white;
                cost.color = Color.white;
            }
            else
            {
                image.color = Color.grey;
                cost.color = c;
            }
        }

        public void ChangeFlipMode(bool flip)
        {
            flipMode = flip;
        }

        public bool CheckInitialTouch(ScrollView sv, Vector3 tapPosition)
        {
            
            // The hit rect is shifted from rt.position by offsetPosition magnitudes and half the
            // rect size. For a 100x80 rect, an offset of (10,-5) and height 80, this gives x -60
            // and y -35.
            float offsetXRC = -(Mathf.Abs(offsetPosition.x) + rt.rect.size.x * 0.5f);
            float offsetYRC = -height + rt.rect.size.y * 0.5f + Mathf.Abs(offsetPosition.y);

            Rect thisRC = new Rect(rt.position.x + offsetXRC,
                rt.position.y + offsetYRC, width, height);


            tapPosition.z = 0;
            if (thisRC.Contains(tapPosition))
            {
                return true;
            }

            return false;
        }

        public void SetSelected(bool selected)
        {
            if (selected)
            {
                // Setting overrideSprite to null goes back to the Image's own sprite.
                bkg.overrideSprite = selectedImg;
            }
            else
            {
                bkg.overrideSprite = null;
            }
        }
    }
}
