/*
 * Shows a localized message popup with either yes/no buttons or a single close button. It stores
 * an optional callback that only the yes button runs, after the close animation starts.
 */
#pragma warning disable 649 //disable warnings required

using UnityEngine;
using UnityEngine.UI;


public class ConfirmationPopupGUI : MonoBehaviour{
	
	public Animator anim;
	public GameObject yesButt, noButt, closeButt;
	public Text message;

	public ActionToPerform action;
	public delegate void ActionToPerform();

	public void OpenPopup(string key, bool showTwoButtons=false, ActionToPerform act=null){
		this.gameObject.SetActive(true);
		anim.Play("Open");

		if(yesButt != null) yesButt.SetActive(showTwoButtons);
		if(noButt != null) noButt.SetActive(showTwoButtons);
		if(closeButt != null) closeButt.SetActive(!showTwoButtons);
		if(message != null) Localization.SetText(message, key, true);

		// A null act clears any callback left from an earlier opening.
		action = act;
	}
	
	public void ClosePopup(){
		GuiSfx.PlayButtonSfx();
		anim.Play("Close");
	}
	
	public void YesButton(){
		ClosePopup();
		if(action != null) action();
	}
	
	public void NoButton(){
		ClosePopup();
	}
}
