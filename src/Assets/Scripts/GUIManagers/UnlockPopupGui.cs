/*
 * Shows a popup announcing a newly available piece, with its big icon loaded from Resources and a
 * localized line naming it. Closing it plays the close animation and, when a StateGame exists,
 * resumes that state's camera animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;

public class UnlockPopupGui : MonoBehaviour {

	public static UnlockPopupGui instance;

	public Image pieceImg;
	public Text txt;

	public Animator anim;

	bool isOpen;

	void Awake()
	{
		instance = this;
		// Starts hidden; OpenPopup activates it again.
		gameObject.SetActive(false);
	}

	public void OpenPopup(string pieceName, string imgName)
	{
		pieceImg.sprite = Resources.Load<Sprite>("_TMP/IconsPiecesBig/" + imgName);
		pieceImg.SetNativeSize();

		Localization.SetText(txt,"RCCE.InGame.PieceAvailable",true);
		// The "#" in the localized sentence is replaced by the upper-cased localized piece name
		// followed by a line break.
		txt.text = txt.text.Replace("#", Localization.getText("RCCE.InGame." + pieceName).ToUpper() + "\n" );
				
		gameObject.SetActive(true);
		anim.Play("Open");
		isOpen = true;
	}

	public void ClosePopup()
	{
		anim.Play("Close");
		GuiSfx.PlayButtonSfx();

		isOpen = false;
		if (StateGame.instance != null)
			StateGame.instance.EnterCameraAnimation();
	}

	public static bool IsOpen()
	{
		return instance.isOpen;
	}


}
