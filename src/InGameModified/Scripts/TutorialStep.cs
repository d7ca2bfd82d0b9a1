/*
 * Runs one tutorial step: it waits for its start condition, activates through the shared
 * TutorialSystem, then waits for its exit condition and deactivates, which enables the next step
 * in its chain. Update polls the step every frame, running CheckForStart while inactive and
 * CheckForEnd once Activate has set isActive. The timer field serves twice: first it counts down a
 * start delay, then Activate reloads it from exitTimer for the exit countdown. The public bool
 * methods are onStart/onExit callbacks that move the camera, start pointer animations, install
 * input validators and hand saved values to the next step through the value field.
 */
using System;
using Rollercoaster;
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialStep : MonoBehaviour
{
  /// <summary>
  /// Found once in Awake; every activation, deactivation and getter call goes through it.
  /// </summary>
  TutorialSystem tutorialSystem;

  public string key               = string.Empty;
  public string keyTitle          = string.Empty;
  /// <summary>
  /// Z rotation in degrees applied to the pointer when this step activates.
  /// </summary>
  public float pointerRotation    = 0.0f;
  public bool isActive            = false;
    /// <summary>
    /// Start delay while inactive, then exit countdown once Activate copies exitTimer into it.
    /// </summary>
    public float timer = 0.0f;
  /// <summary>
  /// Seconds of exit countdown loaded into timer on activation; the default 0 lets timer-based
  /// exits pass on their first check.
  /// </summary>
  public float exitTimer          = 0.0f;
  /// <summary>
  /// Successor in the chain; it is created disabled and enabled when this step deactivates.
  /// </summary>
  public TutorialStep nextTutorial;
  public TutorialPointer.Animations pointerAnimation = TutorialPointer.Animations.HIDE;
  public string objectToPointName = string.Empty;
  public Vector3 pointerPosition  = Vector3.zero;
  public string vignetteTargetName= string.Empty;

  /// <summary>
  /// Callbacks run on activation and deactivation; their bool result is ignored.
  /// </summary>
  public Func<bool> onStart       = null;
  public Func<bool> onExit        = null;

  public TutorialStartCondition startCondition  = TutorialStartCondition.INSTANT;
  public TutorialExitCondition exitCondition    = TutorialExitCondition.TOUCH;
  
  void Awake()
  {
    tutorialSystem = FindObjectOfType<TutorialSystem>();
  }

  protected virtual void Activate()    //activate visual cue in screen
  {
    isActive = true;

    // Registering with the system before onStart lets the pointer and vignette show first, so
    // onStart can then replace the pointer animation, as the drag callbacks do.
    tutorialSystem.ActivateTutorial(this);
    timer = exitTimer;
    if (onStart != null)
    {
      onStart();
    }

  }
  protected virtual void Deactivate()  //destroy visual cues, end actions
  {
    if(nextTutorial != null)
    {//starts next tutorial step in chain
      nextTutorial.enabled = true;
    }
    if (onExit != null)
    {
      onExit();
    }

    // DeactivateTutorial hides the cues, clears the active step and destroys this component, so
    // nothing else in this step runs after it.
    tutorialSystem.DeactivateTutorial(this);
  }
  void Update()
  {
    // Activate sets isActive, so each start condition can call Activate only once before the exit
    // branch takes over.
    if(!isActive)
    {
      CheckForStart();
    }
    else if(isActive)
    {
      CheckForEnd();
    }
  }
  private void CheckForStart()
  {
    switch(startCondition)
    {
      case TutorialStartCondition.TIMER:

        // Start delays use scaled time, so a zero Time.timeScale holds them; the exit countdowns
        // below use unscaled time.
        timer -= Time.deltaTime;
        if( timer <= 0.0f )
        {
          Activate();
        }
        break;
      case TutorialStartCondition.INSTANT:
        Activate();
        break;

      case TutorialStartCondition.IS_IN_LEVEL_SELECTION:
        timer -= Time.deltaTime;
        if( timer <= 0.0f )
        {
          // Once the delay has run out, the step activates on the first frame the state index is 3
          // or 7.
          if(TALRORA_StatesManager.instance.currentStateIndex == 3 ||
             TALRORA_StatesManager.instance.currentStateIndex == 7 )
          {
            Activate();
          }
        }
        break;
      case TutorialStartCondition.IS_LEVEL_STARTED:
        CameraController cc = tutorialSystem.GetCameraController();
        // Without a camera controller the delay does not count down at all.
        if (cc == null)
              return; 
        // The delay runs only while the camera is still, the loading screen is hidden and the
        // unlock popup is closed; with timer 0 the step activates on the first such frame.
        if(!cc.IsAnimationRunning && !LoadingScreenController.IsVisible() && !UnlockPopupGui.IsOpen())
        {          
          timer -= Time.deltaTime;
          if( timer <= 0.0f )
          {
            Activate();
          }
        }
        break;
      case TutorialStartCondition.NOT_CLICKING:
        // Any touch pauses the countdown without resetting it.
        if(!INPUT.IsTouching())
        {          
          timer -= Time.deltaTime;
          if( timer <= 0.0f )
          {
            Activate();
          }
        }

        break;
      case TutorialStartCondition.INSUFFICIENT_BUDGET:
        // This step is started only from SignalInsufficientBudget.
        break;

    }

  }
  private void CheckForEnd()
  {
    switch(exitCondition)
    {
      case TutorialExitCondition.TOUCH:
        if (INPUT.GetTouchUp())
        {
          Deactivate();
        }
        break;
      case TutorialExitCondition.TIMER:
        timer -= Time.unscaledDeltaTime;
        if( timer <= 0.0f )
        {
          Deactivate();
        }
        break;
      case TutorialExitCondition.TOUCH_AFTER_TIMER:
        // Releases before the countdown ends are ignored; with exitTimer 1 the first release after
        // one unscaled second ends the step.
        timer -= Time.unscaledDeltaTime;
        if( timer <= 0.0f )
        {
          if (INPUT.GetTouchUp())
          {
            Deactivate();
          }
        }
        break;

      case TutorialExitCondition.INSTANT:
        Deactivate();
        break;

      // The exit countdown keeps running here, and ClickedDesiredZone ends the step only once
      // timer is at or below zero.
      case TutorialExitCondition.TOUCH_DESIGNED_ZONE:
        //The tutorial manager takes care of calling the clicked zone
        timer -= Time.unscaledDeltaTime;
        break;

      case TutorialExitCondition.ZOOM_IN_OUT:
        CameraController cc = tutorialSystem.GetCameraController();
        if(cc != null)
        {
          // value is the camera z saved by ReadyPinchTutorial; for example, saved -30 and camera
          // now at -33 gives 3 > 2.5 and ends the step.
          if(Mathf.Abs(cc.transform.position.z - value) > 2.5f)
          {
            Deactivate();   
          }
        }
        break;
      case TutorialExitCondition.GOING_TO_LEVEL:
        if(TALRORA_StatesManager.instance.IsTransitioning)
        {
          Deactivate();
        }
        break;
      case TutorialExitCondition.IS_DRAGGING_PIECE:
        SpecialPiecePlacing spp = tutorialSystem.GetSpecialPiecePlacing();
        if(spp != null)
        {
          // The exit countdown advances only while a piece is being placed.
          if(spp.IsPlacing())
          {
            timer -= Time.unscaledDeltaTime;
            if(timer <= 0.0f)
            {
              Deactivate();
            }
          }
        }
        break;
    }
  }
  public void ClickedDesiredZone()
  {
    // Called by TutorialSystem for the active step; a click while the exit timer is still positive
    // is dropped.
    if(exitCondition == TutorialExitCondition.TOUCH_DESIGNED_ZONE && timer <= 0.0f)
    {
      Deactivate();
    }
  }
  public bool SignalInsufficientBudget()
  {
    // The result tells TutorialSystem whether this step took the signal, so it can mark the budget
    // tutorial as seen.
    if (startCondition == TutorialStartCondition.INSUFFICIENT_BUDGET)
    {
      Activate();
      return true;
    }
    return false;
  }

  //Delegates
  public bool DisableMapScrolling()
  {
    // Disabling DraggableMap stops map scrolling; nothing is done when none exists.
    DraggableMap dm = FindObjectOfType<DraggableMap>();
    if (dm != null)
    {
      dm.enabled = false;
    }
    return false;
  }
  //move the camera to a full view of the map
  public bool MoveCameraToFullView()
  {
    CameraController cc = FindObjectOfType<CameraController>();
    
    Level lvl = FindObjectOfType<Level>();
    Vector2 startPos = lvl.startPosition;
    Vector2 endPos = lvl.endPosition;

    // Midpoint of the level's start and end; start (0,0) and end (20,10) give (10,5), with z then
    // forced to -50.
    Vector3 targetPos = Vector2.Lerp(startPos, endPos, 0.5f);
    targetPos.z = -50;

    // Queues a move and a zoom on the camera, both passed -50 and 0.3.
    cc.AddAnimation(targetPos, -50, 0.3f);
    cc.AddZoomAnimation(-50, 0.3f);

    return false;
  }
  //make sure your camera is positionedcorrectly according tothe track first (cameraanimation), then animate the hand
  public bool DrawRailStartToEnd()
  {
    Level lvl = FindObjectOfType<Level>();
    Vector3 finalSpot   = lvl.endPosition;
    // The drag runs from the first path's LastPosition(0) to the level end, both converted to
    // screen pixels so they match touch coordinates.
    Vector3 initialSpot = PathsManager.instance.GetPath(0).LastPosition(0);
    Vector3 initPos = Camera.main.WorldToScreenPoint(initialSpot);
    Vector3 finalPos = Camera.main.WorldToScreenPoint(finalSpot);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, initPos, finalPos);
    // The press must start within 150 pixels of initPos, and a release near finalPos ends the step
    // through ClickedDesiredZone.
    INPUT.SetValidationFunction(tutorialSystem.ValidateInputForDrag);    
    tutorialSystem.SetInputBounds(initPos, 150, finalPos);

    // UI events stay off until a later onExit calls ActivateEventSystem.
    DeactivateEventSystem();
    return false;
  }
  public bool DragLoopToPosition()
  {
    GameObject loopPiece = GameObject.Find("Loop");
    // The Loop position is used as it is, while the target is converted to screen space.
    Vector3 initPos = loopPiece.transform.position;
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 finalPos = Camera.main.WorldToScreenPoint(endObject.transform.position);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, initPos, finalPos);

    INPUT.SetValidationFunction(tutorialSystem.ValidateInputForDrag); 

    DeactivateEventSystem();

    tutorialSystem.SetInputBounds(initPos, 150, finalPos);
    return false;
  }
  float value = 0.0f;
  public bool ReadyPinchTutorial()
  {
    // Saves the camera z as the reference the ZOOM_IN_OUT exit compares against.
    value = tutorialSystem.GetCameraController().transform.position.z;

    DeactivateEventSystem();
    return false;
  }
  public bool DragCurveToBeFlipped()
  {
    GameObject curvePiece = GameObject.Find("180° Curve");    
    Vector3 initPos = curvePiece.transform.position;
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 finalPos = Camera.main.WorldToScreenPoint(endObject.transform.position);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, initPos, finalPos);

    INPUT.SetValidationFunction(tutorialSystem.ValidateInputForDrag); 
    tutorialSystem.SetInputBounds(initPos, 150, finalPos);


    DeactivateEventSystem();

    // Writes into the following step, so nextTutorial must be set; that step then taps on the drop
    // target.
    nextTutorial.pointerAnimation = TutorialPointer.Animations.TAP;
    nextTutorial.pointerPosition = finalPos;

    return false;
  }
  public bool FlipCurve()
  {
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 targetPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    // Flips y so the hole rect is measured from the top of the screen.
    targetPoint.y = Screen.height - targetPoint.y;
    Canvas canvas = FindObjectOfType<Canvas>();
    // size works out to 150 times the canvas scale; scale 2 gives a 300-pixel square centred on
    // the target.
    float scaleFactor = 1.0f / canvas.scaleFactor;
    float size = 150.0f / scaleFactor; 

    Rect hole = new Rect((targetPoint - Vector3.one * size * 0.5f), Vector2.one * size);
    tutorialSystem.darkVignette.Show(hole);

    GameGUI ggui = tutorialSystem.GetGameGUI();

    // The tap limit is saved here for RestoreTimeLimitForTap and the long-tap time in the next
    // step for TakeFlippedCurve, before both are raised to 99 and 100.
    value = ggui.timeLimitForTap;
    nextTutorial.value = ggui.timeForLongTap;
    ggui.timeForLongTap = 100.0f;
    ggui.timeLimitForTap = 99f;

    return false;
  }
  public bool RestoreTimeLimitForTap()
  {
    GameGUI ggui = tutorialSystem.GetGameGUI();
    // value was filled by FlipCurve on this same step.
    ggui.timeLimitForTap = value;
    return false;
  }
  public bool TakeFlippedCurve()
  {
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 initialPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    // Starts the hand 10 pixels below the first target.
    initialPoint -= Vector3.up * 10.0f;
    endObject = GameObject.Find("TutorialTarget02");
    Vector3 targetPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, initialPoint, targetPoint);
    GameGUI ggui = tutorialSystem.GetGameGUI();
    // Blocks dragging in GameGUI until DropFlippedCurve clears it; timeForLongTap gets back the
    // value FlipCurve stored in this step.
    ggui.SetTutorialBlockForDrag(true);
    ggui.timeForLongTap = value;

    return false;
  }
  public bool DropFlippedCurve()
  {
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 initialPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    initialPoint -= Vector3.up * 10.0f;
    endObject = GameObject.Find("TutorialTarget02");
    Vector3 targetPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.DRAG_HAND, initialPoint, targetPoint);
    INPUT.SetValidationFunction(tutorialSystem.ValidateInputDropInPosition);    
    // Bounds centre and destination are both the second target with tolerance 100;
    // ValidateInputDropInPosition checks only the destination.
    tutorialSystem.SetInputBounds(targetPoint, 100, targetPoint);
    tutorialSystem.GetGameGUI().SetTutorialBlockForDrag(false);
    return false;
  }
  public bool HintExample()
  {
    GameObject endObject = GameObject.Find("TutorialTarget01");
    Vector3 initialPoint = Camera.main.WorldToScreenPoint(endObject.transform.position);
    tutorialSystem.pointerObject.StartAnimation(TutorialPointer.Animations.TAP, initialPoint, initialPoint);
    DeactivateEventSystem();
    return false;
  }
  public bool Gift3Hints()
  {
    // Sets rather than adds, so the count becomes 3 whatever it was.
    Rollercoaster.Player.instance.hintsAvailable = 3;
    return false;
  }

  public bool DeactivateEventSystem()
  {
    EventSystem eSystem = FindObjectOfType<EventSystem>();
    if (eSystem != null) eSystem.enabled = false; // none found while a camera animation holds it inactive (CameraController.LockInput)
    return false;
  }
  public bool ActivateEventSystem()
  {
    EventSystem eSystem = FindObjectOfType<EventSystem>();
    if (eSystem != null) eSystem.enabled = true; // none found while a camera animation holds it inactive (CameraController.LockInput)
    return false;
  }

}
