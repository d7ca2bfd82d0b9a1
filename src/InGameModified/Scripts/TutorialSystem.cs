/*
 * Tutorial controller that survives scene loads and exposes its most recently awakened instance
 * through a static accessor. InitializeTutorialForLevel adds chains of TutorialStep components to
 * this object. Each step reports activation and deactivation here, where the popup, pointer
 * animation and dark vignette are shown and hidden and a single active step is tracked. Drag steps
 * install ValidateInputForDrag or ValidateInputDropInPosition as the INPUT validation function,
 * and those validators end the step by calling ClickedDesiredZone when the finger is released at
 * the destination. Popup text is set in this component's Update rather than inside
 * ActivateTutorial.
 */
using Rollercoaster;
using UnityEngine;
using UnityEngine.UI;

public class TutorialSystem : MonoBehaviour
{
    /// <summary>
    /// Overwritten by each Awake, so the latest instance wins.
    /// </summary>
    static TutorialSystem current;
    public DarkVignette darkVignette;
    public TutorialPointer pointerObject;
    public GameObject popupBox;
    public Animator popupBoxAnimator;
    public Text tutorialText;

    //private member
    private CameraController cameraController;
  private SpecialPiecePlacing specialPiecePlacing;
  private GameGUI gameGUI;
    /// <summary>
    /// Once set, SignalInsufficientBudget does nothing until ResetTutorial clears it.
    /// </summary>
    [HideInInspector] public bool insufficientBudgetTutorialSeen;

    /// <summary>
    /// The only step the system treats as shown; null means no tutorial is open.
    /// </summary>
    private TutorialStep activeTutorialElement;
    /// <summary>
    /// Set by ActivateTutorial when a step has text and consumed by Update.
    /// </summary>
    private bool tutorialToActivate = false;

  //fortouching 
  private Vector2 boundInputPosition;
  /// <summary>
  /// Pixel tolerance around both the start position and the destination; these bounds are written
  /// by SetInputBounds and read by the validators.
  /// </summary>
  private float boundInputTolerance;  
  private Vector2 boundInputDestination;
  /// <summary>
  /// True once a press began within tolerance of boundInputPosition; the drag validator then tracks
  /// the destination instead.
  /// </summary>
  private bool boundInputStartedDrag;
  private float boundInputTimer;
  private float boundInputPressRequiredTime;

  public static TutorialSystem GetTutorialSystem()
  {
    return current;
  }

  private void Awake()
  {
    current = this;
    // Keeps the object, and every TutorialStep on it, alive across scene loads.
    DontDestroyOnLoad(gameObject);
  }
  // Use this for initialization
  void Start ()
  {
    string name = "tutorialPointer";
    // Loads the pointer prefab and replaces any inspector-assigned pointerObject with the new
    // instance's TutorialPointer.
    GameObject pointerLoad = Resources.Load("Tutorial/" + name, typeof(GameObject)) as GameObject;
    GameObject pObj = Instantiate(pointerLoad, Vector3.zero, Quaternion.identity);
    pObj.transform.SetParent(transform);
    pointerObject = pObj.GetComponent<TutorialPointer>();

  }

  public void RemoveCurrentTutorials()
  {
    if(activeTutorialElement != null)
    {
      // DeactivateTutorial also destroys the step and enables its successor, which the loop below
      // then destroys too.
      DeactivateTutorial(activeTutorialElement);
      activeTutorialElement = null;
    }

    TutorialStep[] tutorialSteps = GetComponents<TutorialStep>();
    for(int i = 0; i < tutorialSteps.Length; i++)
    {
      Destroy(tutorialSteps[i]);
    }
    // Clears any drag validator a step left installed.
    INPUT.SetValidationFunction(null);
  }
  public void RemoveTutorialChain(TutorialStep te)
  {
    while (te != null)
    {
      TutorialStep next = te.nextTutorial;
      // Unlinking first keeps the destroyed step from referring to the rest of the chain.
      te.nextTutorial = null;
      Destroy(te);
      te = next;
    }
  }
  TutorialStep AddTutorialStep(TutorialStep previousToChain = null)
  {

    // Steps live on the current instance's object, so GetComponents in RemoveCurrentTutorials
    // finds them.
    TutorialStep step = current.gameObject.AddComponent<TutorialStep>();
    if (previousToChain != null)
    {
      previousToChain.nextTutorial = step;
      // Chained steps start disabled, so their polling stays off until the predecessor
      // deactivates; unchained steps start polling at once, so several first steps can wait side
      // by side.
      step.enabled = false;
    }

    return step;
  }

  public void ClickedDesiredZone()
  {
    if(activeTutorialElement != null)
    {
      activeTutorialElement.ClickedDesiredZone(); 
    }
  }

  public void InitializeTutorialForLevel(int level)
  {
    RemoveCurrentTutorials();
    
    // Replayed levels get no tutorial; with maxLevelPlayed 2, level 2 is skipped but level 3 gets
    // the special-piece chain.
    if (Player.instance.maxLevelPlayed >= level)
      return;

    if (!insufficientBudgetTutorialSeen)
    {
      // Added for every unplayed level, including those above 5 that get no other tutorial, until
      // it has been seen.
      SetupInsufficientBudgetTutorial();
    }
    if (level == 1)
    {
      SetupDrawRailTutorial();
    }
    else if (level == 2)
    {
      SetupPanAndZoomTutorial();
    }
    else if (level == 3)
    {
      SetupSpecialPieceTutorial();
    }
    else if (level == 4)
    {
      SetupFlipAndMoveTutorial();
    }
    else if (level == 5)
    {
      SetupHintsTutorial();
    }
    
  }
  public void SetupInsufficientBudgetTutorial()
  {
    TutorialStep tutStep = AddTutorialStep();
    tutStep.key = "RCCE.Tutorial.InsufficientBudget";
    tutStep.startCondition = TutorialStartCondition.INSUFFICIENT_BUDGET;
    // It has no start of its own; once signalled it closes after 6 unscaled seconds.
    tutStep.exitCondition  = TutorialExitCondition.TIMER;
    tutStep.exitTimer      = 6.0f;

  }
  public void SignalInsufficientBudget()
  {
    if (!insufficientBudgetTutorialSeen)
    {
      TutorialStep[] tutorialNodes = GetComponentsInChildren<TutorialStep>();

      foreach (TutorialStep tutStep in tutorialNodes)
      {
        // Ignored while another step is active, so the signal is dropped rather than queued.
        if(tutStep.startCondition == TutorialStartCondition.INSUFFICIENT_BUDGET && 
           activeTutorialElement == null)
        {
          if(tutStep.SignalInsufficientBudget())
          {
            // The flag is set only when a step accepted the signal, so it stays unchanged if no
            // such step exists.
            insufficientBudgetTutorialSeen = true;
            return;
          }
        }
      }
    }
  }
  public void SetupLevelSelectionTutorial()
  {
    TutorialStep tutStep = AddTutorialStep();
    tutStep.startCondition  = TutorialStartCondition.IS_IN_LEVEL_SELECTION;
    tutStep.exitCondition   = TutorialExitCondition.GOING_TO_LEVEL;
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.onStart         = tutStep.DisableMapScrolling;
    tutStep.vignetteTargetName = "Level_01";
    tutStep.objectToPointName = "Level_01";
    // The step activates 0.05 s later, once the state index check also passes.
    tutStep.timer = 0.05f;
    tutStep.pointerRotation = 30;
  }
  public void SetupDrawRailTutorial()
  {
    //  STEP 1
    TutorialStep tutStep = AddTutorialStep();
    // Step 1 waits for the level to settle, frames the map and points at DrawMode; the press
    // arrives through ClickedDesiredZone.
    tutStep.startCondition  = TutorialStartCondition.IS_LEVEL_STARTED;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
    tutStep.onStart         = tutStep.MoveCameraToFullView;
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.vignetteTargetName = "DrawMode";
    tutStep.objectToPointName = "DrawMode";
    tutStep.pointerRotation = 60;
    //  STEP 2
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
    tutStep.timer           = 500f/1000f;
    // DrawRailStartToEnd turns UI events off and installs the drag validator; onExit turns the
    // events back on.
    tutStep.onStart         = tutStep.DrawRailStartToEnd;
    tutStep.onExit = tutStep.ActivateEventSystem;
    tutStep.pointerRotation = 30;
    //  STEP 3
    tutStep = AddTutorialStep(tutStep);
    // Step 3 points at Play.
    tutStep.exitCondition = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
    tutStep.vignetteTargetName = "Play";
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.objectToPointName = "Play";
    tutStep.pointerRotation = -90;
    
  }
  public void SetupPanAndZoomTutorial()
  {
    //  STEP 1    
    TutorialStep tutStep = AddTutorialStep();
    tutStep.key = "RCCE.Tutorial.Zoom_M";
    tutStep.startCondition  = TutorialStartCondition.IS_LEVEL_STARTED;
    tutStep.exitCondition   = TutorialExitCondition.ZOOM_IN_OUT;
    // Screen centre, so 1920x1080 gives (960, 540); it is computed when the chain is built.
    tutStep.pointerPosition.x = Mathf.Lerp(0.0f, Screen.width,  0.5f);
    tutStep.pointerPosition.y = Mathf.Lerp(0.0f, Screen.height, 0.5f);
    tutStep.pointerAnimation = TutorialPointer.Animations.PINCH;
    // ReadyPinchTutorial records the camera z that the ZOOM_IN_OUT exit measures against.
    tutStep.onStart = tutStep.ReadyPinchTutorial;
    //  STEP 2
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.key             = "RCCE.Tutorial.Pan_M";
    tutStep.pointerPosition.x = Mathf.Lerp(0.0f, Screen.width,  0.5f);
    tutStep.pointerPosition.y = Mathf.Lerp(0.0f, Screen.height, 0.5f);
    tutStep.pointerAnimation = TutorialPointer.Animations.DRAG_AROUND;
    tutStep.startCondition  = TutorialStartCondition.NOT_CLICKING;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_AFTER_TIMER;
    // After one second without touching, the step activates, and any release after one more
    // unscaled second ends it.
    tutStep.timer           = 1.0f;
    tutStep.exitTimer               = 1.0f;
    tutStep.onExit = tutStep.ActivateEventSystem;

            

  }
  public void SetupSpecialPieceTutorial()
  {
    //  STEP 1    
    TutorialStep tutStep = AddTutorialStep();
    tutStep.startCondition  = TutorialStartCondition.IS_LEVEL_STARTED;
    tutStep.exitCondition   = TutorialExitCondition.TIMER;
    // Step 1 ends one unscaled second after activation, which enables step 2.
    tutStep.exitTimer       = 1.0f;
    tutStep.onStart = tutStep.MoveCameraToFullView;
    
    //  STEP 2
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.pointerAnimation         = TutorialPointer.Animations.DRAG_HAND;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE; 
    tutStep.onStart         = tutStep.DragLoopToPosition;
    tutStep.onExit = tutStep.ActivateEventSystem;
  }

  public void SetupFlipAndMoveTutorial()
  {
    //  STEP 1    
    TutorialStep tutStep = AddTutorialStep();

    tutStep.onStart = tutStep.MoveCameraToFullView;
    tutStep.startCondition  = TutorialStartCondition.IS_LEVEL_STARTED;
    // Step 1 frames the map and ends on its next poll, enabling step 2.
    tutStep.exitCondition   = TutorialExitCondition.INSTANT;

    //  STEP 2
    tutStep                 = AddTutorialStep(tutStep); 
    // DragCurveToBeFlipped also sets step 3's pointer to a tap on the drop target.
    tutStep.onStart         = tutStep.DragCurveToBeFlipped;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE; 
    tutStep.timer           = 1f;

    //  STEP 3
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.startCondition  = TutorialStartCondition.TIMER;
    tutStep.timer           = 0.5f;
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE;       
    // FlipCurve stores the original tap timings on this step and the next; RestoreTimeLimitForTap
    // and step 4's TakeFlippedCurve put them back, so these steps must stay in this order.
    tutStep.onStart         = tutStep.FlipCurve;
    tutStep.onExit          = tutStep.RestoreTimeLimitForTap;
    tutStep.key             = "RCCE.Tutorial.Flip_M";

    //  STEP 4
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.startCondition  = TutorialStartCondition.TIMER;
    // Step 4 blocks dragging and ends once a piece has been placing for its exit countdown.
    tutStep.exitCondition   = TutorialExitCondition.IS_DRAGGING_PIECE;
    tutStep.timer           = 0.5f;
    tutStep.key             = "RCCE.Tutorial.Move_M";       
    tutStep.onStart         = tutStep.TakeFlippedCurve;

    //  STEP 5
    tutStep                 = AddTutorialStep(tutStep);
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
    tutStep.key             = "RCCE.Tutorial.Move_M";       
    // Step 5 unblocks dragging and installs the drop validator around the second target.
    tutStep.onStart         = tutStep.DropFlippedCurve;
    tutStep.onExit          = tutStep.ActivateEventSystem;
    
  }

  public void SetupHintsTutorial()
  {
    //  STEP 1    
    TutorialStep tutStep = AddTutorialStep();
    tutStep.key             = "RCCE.Tutorial.TryHints";
    tutStep.startCondition  = TutorialStartCondition.IS_LEVEL_STARTED;
    tutStep.exitCondition   = TutorialExitCondition.TOUCH_DESIGNED_ZONE;
    tutStep.vignetteTargetName = "HintButton";
    tutStep.objectToPointName = "HintButton";
    // Hints are set to 3 on activation, and leaving the step frames the map again.
    tutStep.onStart         = tutStep.Gift3Hints;
    tutStep.onExit          = tutStep.MoveCameraToFullView;
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.pointerRotation = 60;

    //  STEP 2
    tutStep                 = AddTutorialStep(tutStep); 
    tutStep.startCondition  = TutorialStartCondition.TIMER;
    tutStep.timer           = 1.0f;
    // Step 2 taps the first target and ends on any release.
    tutStep.exitCondition   = TutorialExitCondition.TOUCH;
    tutStep.pointerAnimation = TutorialPointer.Animations.TAP;
    tutStep.key             = "RCCE.Tutorial.UseHint_M";
    tutStep.pointerRotation = 30;
    tutStep.onStart         = tutStep.HintExample;
    tutStep.onExit          = tutStep.ActivateEventSystem;
  }

    public static bool IsTutorialOpen()
    {
        // Static so callers can ask without an instance; it returns false before any Awake.
        if(current == null)
        {
            return false;
        }
                
        return (current.activeTutorialElement != null);
    }
    // Update is called once per frame
    private void Update ()
  {
    if(tutorialToActivate)
    {
      if(activeTutorialElement != null)
      {
        popupBox.SetActive(true);
        popupBoxAnimator.Play("TextBoxOpen");
            // keyTitle alone also sets the flag, but the text is always looked up by key.
            Localization.SetText(tutorialText, activeTutorialElement.key, true);
        }
      tutorialToActivate = false;
    }
  }

  public void ActivateTutorial(TutorialStep tut)
  {
    activeTutorialElement = tut;
    // Any non-empty key or keyTitle queues the popup for Update.
    if(tut.key != string.Empty)
    {
      tutorialToActivate = true;
    }
    if(tut.keyTitle != string.Empty)
    {
      tutorialToActivate = true;
    }
    pointerObject.transform.rotation = Quaternion.Euler(0,0,tut.pointerRotation);
    // A named object takes priority over pointerPosition; if the name is not found, no animation
    // is started.
    if (tut.objectToPointName != string.Empty)
    {
      GameObject pointTo = GameObject.Find(tut.objectToPointName);
      if (pointTo != null)
      {
        pointerObject.StartAnimation(tut.pointerAnimation,pointTo.transform.position, pointTo.transform.position);
      }
    }
    else
    {
      pointerObject.StartAnimation(tut.pointerAnimation, tut.pointerPosition, tut.pointerPosition);
    }
    if(tut.vignetteTargetName != string.Empty)
    {
      GameObject vignetteTarget = GameObject.Find(tut.vignetteTargetName);
      if(vignetteTarget != null)
      {
        // The vignette target must carry a RectTransform.
        darkVignette.Show(vignetteTarget.GetComponent<RectTransform>());
      }
    }
  }
  public void DeactivateTutorial(TutorialStep tut)
  {
    // The close animation plays only for steps that opened the popup.
    if(tut.key != string.Empty || tut.keyTitle != string.Empty)
    {
      popupBoxAnimator.Play("TextBoxClose");
    }
    pointerObject.Hide();
    if(tut.nextTutorial != null)
    {
      tut.nextTutorial.enabled = true;
    }
    darkVignette.Hide();
    // Clearing the active step lets a new step activate and makes IsTutorialOpen return false;
    // Unity removes the component at the end of the frame.
    activeTutorialElement = null;
    Destroy(tut);
  }

  //Getters and setters
  public CameraController GetCameraController()
  {
        // Cached lazily; a destroyed object compares equal to null in Unity, so a new scene's
        // controller is found again.
        if(cameraController == null)
        {
            cameraController = FindObjectOfType<CameraController>();
        }
        return cameraController;
  }
  public SpecialPiecePlacing GetSpecialPiecePlacing()
  {
        if(specialPiecePlacing == null)
        {
            specialPiecePlacing = FindObjectOfType<SpecialPiecePlacing>();
        }
        return specialPiecePlacing;
  }
  public GameGUI GetGameGUI()
  {
        if(gameGUI == null)
        {
            gameGUI = FindObjectOfType<GameGUI>();
        }
        return gameGUI;
  }
  //Tutorial useful methods
  public void SetInputBounds(Vector2 pos, float tolerance, Vector2 destination, float holdTime = 0f)
  {
    boundInputPosition = pos;
    boundInputTolerance = tolerance;    
    boundInputDestination = destination;
    boundInputStartedDrag = false;
    // boundInputStartedDrag is reset so the next drag must begin at pos again.
    boundInputPressRequiredTime = holdTime;
  }

  public bool ValidateInputForDrag(ref TOUCH[] touches, ref int touchCount, ref Vector2 mousePos, ref TouchPhase mouseClickPhase)
  {
    if(touchCount != 1)
    {   //only a single touch is accepted, anything else is cancelled
      touchCount = 0;
      // touches[0] is written even when touchCount is 0, so the array must hold at least one
      // element.
      touches[0].phase = TouchPhase.Canceled;
      return true;
    }

    TOUCH t = touches[0];
    if (!boundInputStartedDrag)
    {//  Check if the press is inside the bounds
        if(t.phase == TouchPhase.Began)
        {
           // With bound (100,100), tolerance 150 and a press at (200,200), the distance is about
           // 141, so the press is accepted and snapped to the bound.
           float distance = (boundInputPosition - t.position).magnitude;
          if (distance <= boundInputTolerance)
          {//We started the press in the correct zone
            t.position = boundInputPosition;
            boundInputStartedDrag = true;
          }
          else
          {//We started in a wrong zone, we cancel the touch
            t.phase = TouchPhase.Canceled;
          }
        }
        else
        {   //ignore the touch until a press starts in the right position
            // Moves and releases before an accepted press are hidden by a zero count.
            touchCount = 0;
        }
    }
    else
    {
      //  Check for position at certain time
      float destinationDistance = (boundInputDestination - t.position).magnitude;      
      // Within tolerance, the touch is snapped to the destination.
      if(destinationDistance <= boundInputTolerance)
      {//we dragged the finger near zone, we place the virtual touch on the final point
        t.position = boundInputDestination;
      } 

      //Check if the finger was let go to see if the tutorial ended
      if (t.phase == TouchPhase.Ended)
      {//We lifted the finger
        if(destinationDistance <= boundInputTolerance)
        {//Check whether we dragged in the required position to do it
            boundInputStartedDrag = false;
            INPUT.SetValidationFunction(null);
            // The validator removes itself before reporting the click, and ClickedDesiredZone ends
            // the active step only if it is a TOUCH_DESIGNED_ZONE step whose timer has run out.
            TutorialSystem.GetTutorialSystem().ClickedDesiredZone();
        }
        else
        {//startedthedragintheincorrectpositionsowefaketheTOUCHorMOUSE
          // A release away from the destination is reported as a move, so the drag does not end.
          t.phase = TouchPhase.Moved;
        }
      }
      else
      {
        t.phase = TouchPhase.Moved;
      }      
    }

    // Returns true on every path.
    return true;
  }

  //used to print curves in the position of the finger
  public bool ValidateInputDropInPosition(ref TOUCH[] touches, ref int touchCount, ref Vector2 mousePos, ref TouchPhase mouseClickPhase)
  { 
    // Unlike the drag validator, this makes no touch-count or start-position check; touches[0]
    // must exist.
    TOUCH t = touches[0];
    //  Check for position at certain time
    float destinationDistance = (boundInputDestination - t.position).magnitude;      
    if(destinationDistance <= boundInputTolerance)
    {//we dragged the finger near zone, we place the virtual touch on the final point
      t.position = boundInputDestination;
    } 

    //Check if the finger was let go to see if the tutorial ended
    if (t.phase == TouchPhase.Ended)
    {//We lifted the finger
      // Only a release within tolerance of the destination reports the click, as in the drag
      // validator.
      if(destinationDistance <= boundInputTolerance)
      {//Check whether we dragged in the required position to do it
          boundInputStartedDrag = false;
          INPUT.SetValidationFunction(null);
          TutorialSystem.GetTutorialSystem().ClickedDesiredZone();
      }
      else
      {//startedthedragintheincorrectpositionsowefaketheTOUCHorMOUSE
        t.phase = TouchPhase.Moved;
      }
    }
    else
    {
      t.phase = TouchPhase.Moved;
    }      
    
    return true;
  }

  public void ResetTutorial()
  {
    // Lets the insufficient-budget tutorial be signalled again.
    insufficientBudgetTutorialSeen = false;
  }
}
