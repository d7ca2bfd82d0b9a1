/*
 * Opens a fixed store-page address through Application.OpenURL when its public method is called.
 */
using UnityEngine;

public class iOSURL : MonoBehaviour {
	public void OpenIOSURL() {
		Application.OpenURL("https://itunes.apple.com/us/app/app-name/idAPP_ID?ls=1&mt=8");
	}
}
