/*
 * In-game editing HUD. Each LateUpdate refreshes the budget, star and hint counters, then runs the
 * hint-suggestion countdown. It then routes the current touch by the active EditingMode: deleting
 * a path, drawing a rail while checking its estimated cost against the budget, placing a hint, or,
 * in camera-drag mode, telling a tap (flip a piece) from a long press (move a piece) from a camera
 * drag. UI buttons switch modes through SetEditingMode. railBeingDrawnCost is shared by the
 * drawing logic and UpdateTopBars, so the bars preview a rail before it is committed.
 */
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;
public class GameGUI : MonoBehaviour {
	
	/// <summary>
	/// SetEditingModeButton casts its int argument to this enum, so the numeric values must match
	/// the ints it receives.
	/// </summary>
	public enum EditingMode {
		CAMERA_DRAG=0,
		RAIL_PLACEMENT=1,
		DELETE=2,
		HINT=3,
		INACTIVE=4,
	};
	
	public StateGame stateGame;
	public PathBuilder pathBuilder;
	public PathLogicManager logicManager;
	public OptionsGUI options;
	public ConfirmationPopupGUI getFullVersionPopup;
	
	public Level currentLevel;
	
	public Sprite selectedButtonImg;
	
	public Animator guiAnimator;
	public Animator budgetBarAnimator;
	public Animator textMessageAnimator;
	public Text textMessageTxt;
	public Animator hintTooltipAnimator;
	public Text hintTooltipText;
	
	public Camera regularCamera;
	
	public RectTransform[] notInteractiveAreas;
	
	public GameObject startButton;
	public GameObject stopButton;
	public Text hintsAvailableNumTxt;
	public GameObject firstPersonCamButton;
	public GameObject normalCamButton;
	public Image drawRailButton;
	public Image deleteButton;
	public Image hintButton;
	
	public Text budgetTxt;
	public Image budgetBar;
	
	public Text minimumStarsTxt;
	public Text collectedStarsTxt;
	public Text minimumStarsTagTxt;
	public Image minimumStarsTagImg;
	public Image starsCollectedBar;
	
	public GameObject piecesPanel;
	
	/// <summary>
	/// Seconds passed to stateGame.ShowHint when a hint is placed.
	/// </summary>
	public float hintDuration;
	
	/// <summary>
	/// timerTouch and lastTouch hold the time and screen position since the last touch-down in
	/// CAMERA_DRAG mode.
	/// </summary>
	private float timerTouch;
	private Vector2 lastTouch;
	
	/// <summary>
	/// A release before timeLimitForTap seconds counts as a tap (flip). Holding for timeForLongTap
	/// seconds picks up a piece to move it. Moving farther than dragLimitForTap screen units turns
	/// the press into a camera drag.
	/// </summary>
	public float timeLimitForTap;
	public float timeForLongTap;
	public float dragLimitForTap;
	
	/// <summary>
	/// Stays true only while the current press has neither moved past dragLimitForTap nor already
	/// started a move; it gates both the tap-flip and the long-press move.
	/// </summary>
	private bool validLongTap;
	
	/// <summary>
	/// Seconds of editing before a hint tooltip is suggested; counted with scaled Time.deltaTime.
	/// </summary>
	private const float timeForHintSuggestion=180.0f;
	/// <summary>
	/// Seconds left before the tooltip closes. A negative value means no tooltip is showing, which
	/// is the only time the suggestion countdown advances.
	/// </summary>
	private float hintTooltipTimer;
	private float suggestHintTimer=0.0f;
	
	/// <summary>
	/// Estimated cost of the rail currently being drawn. The top bars count it as pending spend,
	/// and it returns to 0 whenever a draw ends or is cancelled.
	/// </summary>
	int railBeingDrawnCost;
	
	EditingMode currentEditingMode;
	
	bool isDrawing;
	
	// tutorial locks
	[HideInInspector]public bool tutorialBlockForDragActive=false;
	
	/// <summary>
	/// Returns to camera-drag mode, shows the start button and refreshes the hint counter.
	/// </summary>
	public void ResetSettings(){
		SetEditingMode(EditingMode.CAMERA_DRAG);
		startButton.gameObject.SetActive(true);
		stopButton.gameObject.SetActive(false);
		hintsAvailableNumTxt.text=Player.instance.hintsAvailable.ToString();
	}
	
	/// <summary>
	/// Places the minimum-stars tag along the stars bar at starsRequired/starsAvailable. For
	/// example, 3 of 5 stars gives 0.6, so the tag sits 60% of the way from the bar's position to
	/// its far end. Zero available stars returns early instead of dividing by zero.
	/// </summary>
	public void SetMinimumStarsTag(){
		if(currentLevel==null)
			return;
		if(currentLevel.starsAvailable==0)
			return;
		float progressAmount=((float)currentLevel.starsRequired)/currentLevel.starsAvailable;
		// The rect width is in canvas units, so it is multiplied by the canvas scaleFactor to
		// compare with the world-space transform position.
		float max_x=starsCollectedBar.transform.position.x+starsCollectedBar.rectTransform.rect.size.x*GetComponentInChildren<Canvas>().scaleFactor;
		float progress_x=Mathf.Lerp(starsCollectedBar.transform.position.x,max_x,progressAmount);
		Vector3 newPos=minimumStarsTagImg.transform.position;
		newPos.x=progress_x;
		minimumStarsTagImg.transform.position=newPos;
	}
	
	public void SetPiecesPanelVisibility(){
		// The pieces panel is shown only for levels with idx above 2.
		piecesPanel.SetActive(currentLevel.idx>2);
	}

	public void BudgetInsufficientAnimation(){
		budgetBarAnimator.Play("BudgetInsufficient");
	}
	
	void LateUpdate(){
		UpdateTopBars();

		// The tooltip countdown uses unscaled time. Any touch release cuts the remaining time to
		// at most 0.15 s, so a tap dismisses the tooltip almost at once.
		if(hintTooltipTimer>=0.0f){
			hintTooltipTimer-=Time.unscaledDeltaTime;
			if(INPUT.GetTouchUp()){
				hintTooltipTimer=Mathf.Min(hintTooltipTimer,0.15f);
			}
			if(hintTooltipTimer<0.0f){
				CloseHintTooltip();
			}
		}else{
			// The suggestion only counts down on levels from idx 5 up, or on levels the player has
			// already reached. At 180 s, OpenHintTooltip resets this timer and sets the tooltip
			// timer to 6 s, pausing this branch until the tooltip closes.
			if(currentLevel.idx>=5 || Player.instance.maxLevelPlayed>=currentLevel.idx){
				suggestHintTimer+=Time.deltaTime;
				if(suggestHintTimer>=timeForHintSuggestion){
					if(Player.instance.hintsAvailable==0){
						OpenHintTooltip("RCCE.InGame.GetHints");
					}else{
						OpenHintTooltip("RCCE.InGame.UseHintPopup");
					}
				}
			}
		}
		
		//** editing logic.
		
		Vector2 touchPos=INPUT.MousePosition();
		
		// Input is refused during a flip command, while the unlock popup or shop is open, or when
		// the touch lies over a non-interactive area.
		bool inputAllowed=true;
		if(logicManager!=null)
			inputAllowed=!logicManager.IsFlipCommand();
		
		bool isValidTouch=IsInputValid(touchPos);
		inputAllowed=inputAllowed && !UnlockPopupGui.IsOpen() && isValidTouch && !ShopGui.IsOpen();

		// True for zero touches as well as one.
		bool isSingleTouch=INPUT.TouchCount()<=1;
		
		if(currentEditingMode==EditingMode.DELETE){
			if(isSingleTouch && INPUT.GetTouchUp() && inputAllowed){
				int deleteCount;
				int selectedDelete=PathsManager.instance.SelectPath(INPUT.MousePositionWithoutOffset(),out deleteCount);
				// The delete needs a hit (-1 means nothing was selected) and a deleteCount above
				// 1. Afterwards the mode drops back to camera drag.
				if(selectedDelete!=-1 && deleteCount>1){
					logicManager.DeletePiece(selectedDelete,deleteCount);
					SetEditingMode(EditingMode.CAMERA_DRAG);
					GuiSfx.PlayDeleteRailSfx();
				}
			}
		}else if(currentEditingMode==EditingMode.RAIL_PLACEMENT){
			if(isSingleTouch){
				// Each new draw is limited to StateGame.validDrawArea with unlimited length, and
				// the pending cost starts from 0.
				if(INPUT.GetTouchDown() && inputAllowed){
					isDrawing=true;
					railBeingDrawnCost=0;
					pathBuilder.StartDraw(StateGame.validDrawArea,float.MaxValue);
				}else if(INPUT.GetTouchUp()){
					
					if(isDrawing){
						SetEditingMode(EditingMode.CAMERA_DRAG);
					}
						
					isDrawing=false;
					
					// Compares the pending cost with the remaining budget. With budget 100 and 70
					// spent, a 35-cost rail (35 > 30) is cancelled with an error and a tutorial
					// signal, while a 30-cost rail is committed.
					if(railBeingDrawnCost>(currentLevel.budget-currentLevel.BudgetSpent(0))){
						// too expensive
						pathBuilder.CancelDraw();
						GuiSfx.PlayErrorSfx();
						TutorialSystem.GetTutorialSystem().SignalInsufficientBudget();
					}else{
						pathBuilder.StopDraw();
					}
					railBeingDrawnCost=0;
				}else if(isDrawing){
					// measure contruction cost.
					BezierRailPath tempPath=pathBuilder.TempPath;
					if(tempPath==null)
						return;
					
					Vector3 estimateFirst=tempPath.FirstPosition(0);
					Vector3 estimateLast=tempPath.LastPosition(0);
					int estimatedCost=Mathf.CeilToInt((estimateLast-estimateFirst).magnitude*currentLevel.costBasicRail);
					
					railBeingDrawnCost=estimatedCost;
				}
			}else if(isDrawing){
				// cancel if they try touching with a second finger.
				isDrawing=false;
				pathBuilder.CancelDraw();
				railBeingDrawnCost=0;
			}
		}else if(currentEditingMode==EditingMode.HINT){
			// A touch shows the hint at the touch point, spends one hint and saves at once. If
			// that was the last hint, the suggestion timer is set 5 s short of its limit, so the
			// get-hints tooltip follows about 5 s later.
			if(INPUT.GetTouchDown() && inputAllowed){
				stateGame.ShowHint(INPUT.MousePosition(),hintDuration);
				SetEditingMode(EditingMode.CAMERA_DRAG);
				Player.instance.hintsAvailable--;
				hintsAvailableNumTxt.text=Player.instance.hintsAvailable.ToString();
				Player.instance.saveGame.Save();
				if(Player.instance.hintsAvailable==0){
					suggestHintTimer=timeForHintSuggestion-5.0f;
				}
				GuiSfx.PlayHintOnScreen();
			}
		}else if(currentEditingMode==EditingMode.CAMERA_DRAG && Application.isPlaying){
			bool darkVignetteOn=TutorialSystem.GetTutorialSystem().darkVignette.IsVisible();
			// A touch-down in camera mode tries to start a draw directly. If pathBuilder reports a
			// linked draw, the mode becomes RAIL_PLACEMENT and the frame ends, so later frames
			// continue the draw in that branch. Otherwise the draw is cancelled.
			if(isSingleTouch && INPUT.GetTouchDown() && inputAllowed && !tutorialBlockForDragActive){
				if(!darkVignetteOn){
					isDrawing=true;
					pathBuilder.StartDraw(StateGame.validDrawArea,float.MaxValue);
					if(pathBuilder.isDrawLinked()){
						SetEditingMode(EditingMode.RAIL_PLACEMENT);
						return;
					}
					
					// not enough rails
					pathBuilder.CancelDraw();
					isDrawing=false;
				}
			}
			
			// The camera accepts a drag from this touch only if input is allowed and neither the
			// tutorial block nor the dark vignette is on. A release always restores it.
			if(INPUT.GetTouchDown())
				stateGame.cameraController.validInput=inputAllowed && !tutorialBlockForDragActive && !darkVignetteOn;
			
			if(INPUT.GetTouchUp()){
				stateGame.cameraController.validInput=true;
			}
			
			// The release check runs before the touch-down reset, so validLongTap here still
			// belongs to the press being released.
			if(INPUT.GetTouchUp() && inputAllowed){
				if(timerTouch<timeLimitForTap && validLongTap && !tutorialBlockForDragActive){ //** if, while dragging camera, we click a piece, flip it
					if(logicManager.SelectPiece(regularCamera)){
						logicManager.Flip(stateGame.piecePlacing);
					}
				}
				validLongTap=false;
			}
			
			if(INPUT.GetTouchDown() && inputAllowed){
				lastTouch=INPUT.MousePosition();
				timerTouch=0.0f;
				validLongTap=true;
			}
			
			// If no piece lies under the touch once timeForLongTap is reached, validLongTap stays
			// true and selection is retried every frame until the finger moves or lifts. A
			// successful move turns off one-finger camera drag so the camera stays put.
			if(validLongTap){
				if((lastTouch-INPUT.MousePosition()).magnitude>dragLimitForTap){ //** we were already dragging
					validLongTap=false;
				}
				timerTouch+=Time.deltaTime; //** timer
				if(timerTouch>=timeForLongTap){ //** if we have been dragging for the time limit (keep holding after tap)...
					if(logicManager.SelectPiece(regularCamera)){ //** and then, try to select the piece we are dragging
						logicManager.Move(stateGame.piecePlacing,stateGame.editingCamera,!tutorialBlockForDragActive); //** move the piece, not the camera
						stateGame.cameraController.dragOneTouch=false;
						
						validLongTap=false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false if touchPos lies inside any notInteractiveAreas rect. On levels with idx 1 and
	/// 2 the first area is ignored. With no current level, every area is skipped.
	/// </summary>
	public bool IsInputValid(Vector2 touchPos){
		for(int i=0;i<notInteractiveAreas.Length;i++){
			if(currentLevel==null || (currentLevel.idx==1 && i==0) || (currentLevel.idx==2 && i==0))
				continue;
			if(RectTransformUtility.RectangleContainsScreenPoint(notInteractiveAreas[i],touchPos))
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// The budget texts and bar include railBeingDrawnCost. The insufficient-budget animation
	/// replays every frame while spent plus pending cost exceeds the budget.
	/// </summary>
	void UpdateTopBars(){
		if(currentLevel==null)
			return;
		
		minimumStarsTxt.text=currentLevel.starsRequired.ToString();
		budgetTxt.text=currentLevel.BudgetRemainingToString(railBeingDrawnCost);
		
		budgetBar.fillAmount=currentLevel.BudgetRemainingPercentage(railBeingDrawnCost);
		
		if(currentLevel.BudgetSpent(railBeingDrawnCost)>currentLevel.budget){
			BudgetInsufficientAnimation();
		}
		
		//** stars
		
		minimumStarsTagTxt.text=currentLevel.starsRequired.ToString();
		
		collectedStarsTxt.text=currentLevel.StarsCollectedToString();
		starsCollectedBar.fillAmount=currentLevel.StarsCollectedBarPercentage();
		
		hintsAvailableNumTxt.text=Player.instance.hintsAvailable.ToString();
	}
	
	/// <summary>
	/// Choosing the mode that is already active toggles back to CAMERA_DRAG, except INACTIVE.
	/// Pressing delete twice, for example, gives DELETE and then CAMERA_DRAG. Only the matching
	/// button is highlighted, and one-finger camera drag is enabled only in CAMERA_DRAG.
	/// </summary>
	public void SetEditingMode(EditingMode mode){
		if(mode==currentEditingMode && mode!=EditingMode.INACTIVE)
			mode=EditingMode.CAMERA_DRAG;
		
		currentEditingMode=mode;
		
		drawRailButton.overrideSprite=(currentEditingMode==EditingMode.RAIL_PLACEMENT) ? selectedButtonImg : null;
		deleteButton.overrideSprite=(currentEditingMode==EditingMode.DELETE) ? selectedButtonImg : null;
		hintButton.overrideSprite=(currentEditingMode==EditingMode.HINT) ? selectedButtonImg : null;
		
		stateGame.cameraController.dragOneTouch=mode==EditingMode.CAMERA_DRAG;
	}
	
	//** public gui events
	
	public void OpenHintTooltip(string key){
		hintTooltipAnimator.Play("OpenHintTooltip");
		hintTooltipTimer=6.0f;
		suggestHintTimer=0.0f;
		Localization.SetText(hintTooltipText,key,true);
	}
	
	public void CloseHintTooltip(){
		hintTooltipAnimator.Play("CloseHintTooltip");
	}
	
	/// <summary>
	/// Makes the suggestion appear timeToPopup seconds from now. A value of 30, for example, sets
	/// the timer to 150 of 180.
	/// </summary>
	public void SetHintTooltipDelay(float timeToPopup){
		suggestHintTimer=timeForHintSuggestion-timeToPopup;
	}
	
	public void ScrollPiecesButton(bool goUp){
		GuiSfx.PlayButtonSfx();
		stateGame.scrollView.ScrollListButton(goUp,1.0f);
	}

	public void SetEditingModeButton(int mode){
		if(stateGame.hintVisible){
			GuiSfx.PlayErrorSfx(); // block all editing while hint is displayed.
		}else{
			// Drawing is refused when even one basic rail would exceed the budget. Choosing hint
			// mode with no hints left opens the shop instead.
			if(mode==(int)EditingMode.RAIL_PLACEMENT && (currentLevel.BudgetSpent(0)+currentLevel.costBasicRail)>currentLevel.budget){ // Too expensive.
				GuiSfx.PlayErrorSfx();
				
				BudgetInsufficientAnimation();
			}else if(mode==(int)EditingMode.HINT && Player.instance.hintsAvailable<=0){ // No hints available.
				GuiSfx.PlayButtonSfx();
				ShopGui.OpenShop(GetComponentInChildren<Canvas>().gameObject);
			}else{
				SetEditingMode((EditingMode)mode);
				GuiSfx.PlayButtonSfx();
			}
		}
	}
	
	public void UndoButton(){
		stateGame.Undo();
		SetEditingMode(EditingMode.CAMERA_DRAG);
		GuiSfx.PlayButtonSfx();
		GuiSfx.PlayDeleteRailSfx();
	}
	
	public void StartRunButton(){
		if(stateGame.hintVisible){ // block all editing while hint is displayed.
			GuiSfx.PlayErrorSfx();
			return;
		}
		
		SpecialPiecePlacing piecePlacing=stateGame.piecePlacing;
		// Any unfinished special-piece placement is cancelled before the simulation starts.
		if(piecePlacing.IsPlacing())
			piecePlacing.CancelPlacement(true);
		
		stateGame.StartSimulation();
		SetFirstPersonCameraButton(false);
		
		guiAnimator.Play("GoToRun");
		
		suggestHintTimer=0.0f;
		// Zeroing the tooltip timer makes the next LateUpdate drive it negative and close any open
		// tooltip.
		hintTooltipTimer=0.0f;
		
		GuiSfx.PlayButtonCartSfx();
		
		startButton.gameObject.SetActive(false);
		stopButton.gameObject.SetActive(true);
	}
	
	public void OptionsButton(){
		GuiSfx.PlayButtonSfx();
		options.OpenOptions();
	}
	
	/// <summary>
	/// Shows one camera button and hides the other, then forwards the choice to stateGame.
	/// </summary>
	public void SetFirstPersonCameraButton(bool firstPersonOn){
		GuiSfx.PlayButtonSfx();
		firstPersonCamButton.SetActive(firstPersonOn);
		normalCamButton.SetActive(!firstPersonOn);
		stateGame.ToggleFirstPerson(firstPersonOn);
	}
	
	public void StopRunButton(){
		stateGame.StopSimulation(true);
		guiAnimator.Play("GoToEdit");
		GuiSfx.PlayButtonSfx();
		startButton.gameObject.SetActive(true);
		stopButton.gameObject.SetActive(false);
	}
	
	public void SetTutorialBlockForDrag(bool blockIsActive){
		tutorialBlockForDragActive=blockIsActive;
	}
	
	public void ShowTextMessage(string key){
		textMessageAnimator.Play("TextMessageAppears");
		Localization.SetText(textMessageTxt,key,true);
	}
}
