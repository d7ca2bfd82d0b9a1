// When a tutorial step starts
public enum TutorialStartCondition
{
  INSTANT = 0,
  TIMER,
  IS_IN_LEVEL_SELECTION,
  IS_LEVEL_STARTED,
  NOT_CLICKING,
  INSUFFICIENT_BUDGET
}
