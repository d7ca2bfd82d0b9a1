/*
 * Locked map region. SetValues shows stars collected against stars required and picks a warning:
 * more levels must be completed once the stars suffice, and more stars are needed otherwise. The
 * unlock animation and FinishedUnlockingAnimation return control to StateWorldMap's animation
 * sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;

public class MapBlockGUI : MonoBehaviour {
	
	public GameObject popup;
	public Text titleTxt;
	public Text warningTxt;
	public Text starsNumTxt;
	public Image bar;
	
	Animator anim;
	
	StateWorldMap worldMap;
	
	void Awake(){
		anim=GetComponent<Animator>();
	}
	
	public void SetValues(StateWorldMap map,bool showPopup,int stars,int starsRequired){
		worldMap=map;
		
		popup.SetActive(showPopup);
		
		starsNumTxt.text=stars.ToString()+"/"+starsRequired.ToString();
		// For example, 12 of 20 stars fills the bar to 0.6 and shows the need-more-stars warning.
		bar.fillAmount=((float) stars)/starsRequired;
		
		if(stars>=starsRequired){
			Localization.SetText(warningTxt,"RCCE.Map.NeedToCompleteLevels",true);
		}else{
			Localization.SetText(warningTxt,"RCCE.Map.NeedMoreStars",true);
		}
	}
	
	public void PlayUnlockAnimation(){
		anim.Play("MapBlockUnlock");
		GuiSfx.PlayUnlockContinent();
	}
	
	public void FinishedUnlockingAnimation(){
		worldMap.NextAnimationsStep();
	}
}
