/*
 * Opens a fixed store-page address through Application.OpenURL when its public method is called.
 */
using UnityEngine;

public class AndroidURL : MonoBehaviour {
	public void OpenAndroidURL(){
		Application.OpenURL("http://play.google.com/store/apps/details?id=com.example.app");
	}
}
