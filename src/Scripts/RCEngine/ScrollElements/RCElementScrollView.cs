/*
 * Runs the scrolling list of buyable track pieces. A touch inside the scroll rect selects the item
 * under it. Moving that touch right past dragMarginX spawns the piece, or gives budget-error
 * feedback if the player can't afford it. The ScrollRect is then disabled until the touch is
 * released, so the list doesn't move under the finger. Button scrolling is eased with SmoothStep
 * over scrollTime, and desiredScrollTimer serves as the clock, with -1 meaning idle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rollercoaster
{
    public class RCElementsScrollView : ScrollView
    {
        private RectTransform scrollRectRT;
        public float scrollTime = 0.3f;
        public float piecesToScrollWithOneButtonPress = 2;

        public RCElementViewItem touchedItem = null;
        private float dragMarginX;
        private ScrollRect scrollRect = null;
        private GameGUI gui;

        private float startVerticalPosition;
        private float desiredVerticalPosition;
        private float desiredScrollTimer = -1;

        void Start()
        {
            // The drag threshold is the list's x position plus its sizeDelta width; a position of
            // 100 and a width of 200 put it at 300.
            dragMarginX = transform.position.x + GetComponent<RectTransform>().sizeDelta.x;
            scrollRect = FindObjectOfType<ScrollRect>();
            scrollRectRT = scrollRect.GetComponent<RectTransform>();
            gui = FindObjectOfType<GameGUI>();
        }

        public void ChangeFlipMode(bool flip)
        {
            foreach (var it in items)
            {
                (it as RCElementViewItem).ChangeFlipMode(flip);
            }
        }

        public void UpdatePieceForBudget(int moneyAvailable)
        {
            int i;
            RCElementViewItem curItem;
            for (i = 0; i < items.Count; i++)
            {
                curItem = items[i] as RCElementViewItem;
                // An item is affordable when its cost is at or below the budget, so a cost of 50
                // with 50 available still counts.
                curItem.SetAffordability(curItem.costNum <= moneyAvailable);
            }

        }


        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            if (INPUT.GetTouchUp())
            {
                // This runs on every release, even when no item was touched, and undoes the
                // disable done on a drag-out below.
                scrollRect.enabled = true;
            }
            if (touchedItem != null)
            {
                if (INPUT.GetTouchUp())
                {
                    touchedItem.SetSelected(false);
                    touchedItem = null;
                }
                else if (INPUT.MousePositionWithoutOffset().x > dragMarginX)
                {
                    if (touchedItem.affordable)
                    {
                        // An active tutorial block stops the spawn, but the item is still
                        // deselected below.
                        if (gui == null || !gui.tutorialBlockForDragActive)
                            touchedItem.SpawnPiece();
                    }
                    else
                    {
                        GuiSfx.PlayErrorSfx();
                        TutorialSystem.GetTutorialSystem().SignalInsufficientBudget();
                        if (gui != null)
                        {
                            gui.BudgetInsufficientAnimation();
                            gui.stateGame.cameraController.validInput = false;
                        }
                    }
                    touchedItem.SetSelected(false);
                    touchedItem = null;
                    scrollRect.StopMovement();
                    scrollRect.enabled = false;
                    // With factorMove 0 the delta is zero, so this restarts the tween toward the
                    // current target, or toward the current position when idle, and the list
                    // settles in place.
                    ScrollListButton(true, 0);
                }
            }

            if (INPUT.GetTouchDown())
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(this.scrollRectRT, INPUT.MousePosition()))
                {
                    // All items are tested, so if hit rects overlap the last match becomes
                    // touchedItem.
                    for (int i = 0; i < items.Count; i++)
                    {
                        RCElementViewItem RCe = items[i] as RCElementViewItem;

                        if (RCe.CheckInitialTouch(this, INPUT.MousePositionWithoutOffset()))
                        {
                            touchedItem = RCe;
                            touchedItem.SetSelected(true);
                        }
                    }
                }
            }

            if (desiredScrollTimer >= 0)
            {
                // t is elapsed time over scrollTime; at 0.15 of 0.3 the position is midway between
                // start and target. The final snap below is needed because t is sampled before the
                // timer grows.
                scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(startVerticalPosition, desiredVerticalPosition, desiredScrollTimer / scrollTime);
                desiredScrollTimer += Time.deltaTime;
                if (desiredScrollTimer >= scrollTime)
                {
                    desiredScrollTimer = -1;
                    scrollRect.verticalNormalizedPosition = desiredVerticalPosition;
                }
            }
        }

        public void ScrollListButton(bool goUp, float factorMove = 1)
        {
            startVerticalPosition = scrollRect.verticalNormalizedPosition;
            // h is the part of the content that can scroll, in pixels: content height minus
            // viewport height.
            float h = scrollRect.content.sizeDelta.y - scrollRectRT.sizeDelta.y;

            float deltaForItem = scrollRect.content.sizeDelta.y / elementsList.Count;
            // One item's share of content height becomes a normalized offset. Content 1000,
            // viewport 400 and 10 elements give 100 / 600 * 2 ≈ 0.333 per press.
            float delta = deltaForItem / h * piecesToScrollWithOneButtonPress;
            if (!goUp)
            {
                delta *= -1;
            }
            delta *= factorMove;
            // A press during a running tween adds to the current target, so quick presses add up
            // instead of restarting from the current position.
            if (desiredScrollTimer >= 0)
            {
                desiredVerticalPosition += delta;
            }
            else
            {
                desiredVerticalPosition = startVerticalPosition + delta;
            }
            desiredVerticalPosition = Mathf.Clamp01(desiredVerticalPosition);
            desiredScrollTimer = 0;
        }

        /// <summary>
        /// Returns the first listed piece whose unlockLevel equals level, or null. Along the way it
        /// writes pieceName onto each prefab behaviour it checks.
        /// </summary>
        public RCElementBehaviour GetNewPieceAvailable(int level)
        {
            for (int i = 0; i < elementsList.Count; i++)
            {
                var item = elementsList[i] as RCElementPOD;

                SerializableSpecialPiece ssp = item.resource as SerializableSpecialPiece;
                RCElementBehaviour behaviour = ssp.ObjectToInstantiate.GetComponentInChildren<RCElementBehaviour>();
                behaviour.pieceName = ssp.name;
                if (behaviour.unlockLevel == level)
                {
                    return behaviour;
                }
            }
            return null;
        }

    }
}
