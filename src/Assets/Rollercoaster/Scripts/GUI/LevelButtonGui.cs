/*
 * Level-select button. SetLevel fills in the level number and star progress and plays the locked
 * or unlocked animation. Click opens the level through StateWorldMap when active, and plays an
 * error sound otherwise. UnlockAnimationFinished advances the world map's animation sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;

public class LevelButtonGUI : MonoBehaviour {
	
	public Text levelNumTxt;
	public Text starsCollectedTxt;
	public Image starsBar;
	public GameObject perfectBar;
	public Text perfectTxt;
	
	public Text deactivatedNumTxt;
	
	int levelIdx;
	bool isActive;
	
	Animator anim;
	
	StateWorldMap worldMap;
	
	void Awake(){
		anim=GetComponent<Animator>();
	}
	
	/// <summary>
	/// Returns without storing anything if Awake found no Animator. The perfect bar shows only on
	/// an active level whose stars equal starsMax, such as 3/3.
	/// </summary>
	public void SetLevel(StateWorldMap map,int levNum,bool active,int stars,int starsMax,bool unlockRequired=false){
		if(anim==null){
			return;
		}
		worldMap=map;
		levelIdx=levNum;
		isActive=active;
		levelNumTxt.text=levNum.ToString();
		deactivatedNumTxt.text=levNum.ToString();
		
		starsBar.fillAmount=((float) stars)/starsMax;
		starsCollectedTxt.text=stars.ToString()+"/"+starsMax.ToString();
		perfectBar.gameObject.SetActive(isActive && stars==starsMax);
		if(active){
			anim.Play("LevelButtonUnlocked");
		}else{
			anim.Play("LevelButtonLocked");
		}
	}
	
	public void PlayUnlockAnimation(){
		GuiSfx.PlayUnlockLevel();
		anim.Play("LevelButtonUnlock");
		// Marking the button active lets later clicks open the level.
		isActive=true;
	}
	
	public void Click(){
		if(isActive){
			worldMap.GoToGame(levelIdx);
			GuiSfx.PlayButtonSfx();
		}else{
			//** show error, not available
			GuiSfx.PlayErrorSfx();
		}
	}
	
	public void UnlockAnimationFinished(){
		worldMap.NextAnimationsStep();
	}
}
