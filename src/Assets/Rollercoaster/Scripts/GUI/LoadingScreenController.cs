/*
 * Shows, hides and updates one loading overlay through static methods. Awake stores the component
 * in the shared instance, keeps it across scene loads, and shows it with default text and an empty
 * bar, so every static call needs Awake to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenController : MonoBehaviour {
	public static LoadingScreenController instance;
	
	public Image loadingBar;
	public Text loadingText;
	
	void Awake(){
		DontDestroyOnLoad(gameObject);
		instance=this;
		SetText("Loading...");
		ShowLoadingScreen();
	}
	
	public static void ShowLoadingScreen(){
		instance.gameObject.SetActive(true);
		UpdateProgressBar(0.0f);
	}
	
	public static void HideLoadingScreen(){
		instance.gameObject.SetActive(false);
	}
	
	public static void UpdateProgressBar(float prog){
		// Clamp01 limits the fill, so 1.5 fills the bar and -0.2 empties it.
		instance.loadingBar.fillAmount=Mathf.Clamp01(prog);
	}
	
	public static void SetText(string text){
		instance.loadingText.text=text;
	}
	
	public static bool IsVisible(){
		return instance.gameObject.activeInHierarchy;
	}
}
