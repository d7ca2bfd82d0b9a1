// When a tutorial step ends
public enum TutorialExitCondition
{
  TOUCH = 0,
  TIMER,
  TOUCH_AFTER_TIMER,
  INSTANT,
  TOUCH_DESIGNED_ZONE,
  ZOOM_IN_OUT,
  GOING_TO_LEVEL,
  IS_DRAGGING_PIECE
}
