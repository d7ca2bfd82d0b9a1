/*
 * Acts as a persistent bridge between the Spil SDK (ads and analytics), XIapManager purchases and
 * XSocial achievements. Awake stores the instance in a static field, and the static Buy and
 * RestoreIAPP methods reach instance state through that field. Reward videos follow a fixed order:
 * RequestVideoADV stores a callback, AdAvailableHandler plays the ad, and AdFinishedHandler
 * reports the reward and clears the callback. Purchases run one at a time, with lastID and
 * waitingGui marking the purchase in progress until ResponsePurchased resets them.
 */
using UnityEngine;
using SpilGames.Unity;
using SpilGames.Unity.Utils;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Rollercoaster;

public class WrapperSpil : MonoBehaviour {

	/// <summary>
	/// Set in Awake. Buy, ResponsePurchased and RestoreIAPP dereference it, so they need Awake to
	/// have run first.
	/// </summary>
	private static WrapperSpil wrapper;
	public GameObject waitingGui;

	public static bool IsConnected (){
		return (Application.internetReachability!=NetworkReachability.NotReachable);
	}
	//---------------------------
	void Awake (){
		Debug.Log ("------------>>> WRAPPERSPIL Awake");
		WrapperSpil.wrapper = this;
		// Prevent the manager to be destroyed when loading a new scene.
		DontDestroyOnLoad (this.gameObject);
		// The waiting overlay must outlive scene loads, because a purchase started in one scene
		// may be answered after another scene has loaded.
		DontDestroyOnLoad (this.waitingGui.gameObject);

		// Unsubscribing before subscribing means this instance's handler is attached at most once,
		// even if Awake runs again.
		Spil.Instance.OnAdStarted -= AdStartedHandler; 
		Spil.Instance.OnAdStarted += AdStartedHandler; 

		Spil.Instance.OnAdFinished -= AdFinishedHandler; 
		Spil.Instance.OnAdFinished += AdFinishedHandler; 

		Spil.Instance.OnAdAvailable -= AdAvailableHandler;
		Spil.Instance.OnAdAvailable += AdAvailableHandler;

		Spil.Instance.OnAdNotAvailable -=  AdNotAvailableHandler;
		Spil.Instance.OnAdNotAvailable +=  AdNotAvailableHandler;

		// IAP is initialized without a callback, so no handler here receives the initialization
		// result. SetStaticCurrent runs before Authentication.
		XIapManager.InitializeIap ();
		this.GetComponent<XSocial>().SetStaticCurrent ();

		XSocial.Authentication (null);
	}

	//---------------------------
	private void AdAvailableHandler(enumAdType adType){
		Debug.Log ("------------>>> AdAvailableHandler");
		Player pl = Player.instance;
		// With ads disabled, an ad is played only if a reward video was requested, meaning a
		// callback is pending. Unrequested promos are skipped.
		if(pl.adsDisabled && WrapperSpil.s_ResponseReward == null){
			Debug.Log("pl.adsDisabled -> no video promo non richiesto");
			return;
		}
		Debug.Log("Play");

		if (adType == enumAdType.RewardVideo) {
			Debug.Log("RewardVideo");
			Spil.Instance.PlayVideo();
		} else if (adType == enumAdType.MoreApps) {
			Debug.Log("MoreApps");
			Spil.Instance.PlayMoreApps ();
		} else {
			// Any other ad type is not played, and the pending reward callback is dropped without
			// being invoked.
			WrapperSpil.s_ResponseReward = null;
		}
	}

	//---------------------------
	private void AdNotAvailableHandler(enumAdType adType){
		Debug.Log("------------>>> Ad was not available");
		WrapperSpil.s_ResponseReward = null;
	}

	//---------------------------
	public delegate void ResponseReward(bool reward); 
	/// <summary>
	/// Holds at most one pending reward callback. It is cleared after a single use in
	/// AdFinishedHandler, or when no ad is available.
	/// </summary>
	private static ResponseReward s_ResponseReward = null;

	//---------------------------
	public static void RequestVideoADV(ResponseReward callback){
		Debug.Log ("------------>>> RequestVideoADV");
		WrapperSpil.s_ResponseReward = callback;
		Spil.Instance.SendRequestRewardVideoEvent ();
	}
	private bool sfxWasActive;
	private bool musicWasActive;
	//---------------------------
	private void AdStartedHandler(){
		// The values these calls return are kept so that AdFinishedHandler can pass them back and
		// restore the audio state.
		this.musicWasActive = MusicManager.SetMusicActive (false);
		this.sfxWasActive = AudioManager.SetSfxActive (false);
	}

	//---------------------------
	private void AdFinishedHandler(SpilAdFinishedResponse response){
		Debug.Log ("------------>>> AdFinishedHandler");  

		MusicManager.SetMusicActive (this.musicWasActive);
		AudioManager.SetSfxActive (this.sfxWasActive);

		if (WrapperSpil.s_ResponseReward != null) {
			// The reward counts as earned when response.reward is non-null. The callback is then
			// cleared so it fires only once.
			WrapperSpil.s_ResponseReward (response.reward != null);
		}
		WrapperSpil.s_ResponseReward = null;
	}

	//---------------------------
	public static void TrackShare(string platform){
		Spil.Instance.TrackShareEvent (platform);
		UnlockAchievement ("com.telvivik.sharegif");
	}

	//---------------------------
	public static void TrackLevelEvent(string level, int numStars, int score){        
		Dictionary<string,string> data=new Dictionary<string, string>();
		data.Add("stars", numStars.ToString());
		data.Add("score", score.ToString());
		Spil.Instance.SendCustomEvent(level+"_complete",data);

		UnlockAchievement ("com.telvivik.firstlevel");
		// The thresholds are checked independently. For example, numStars 25 unlocks both the
		// 10-star and 20-star achievements, and every call unlocks the first-level one.
		if (numStars >= 10) {
			UnlockAchievement ("com.telvivik.10stars");
		}
		if (numStars >= 20) {
			UnlockAchievement ("com.telvivik.20stars");
		}
	}

	//---------------------------
	public static void TrackHintEvent(string level){        
		// Sends one event per level and a second event shared by all levels.
		Spil.Instance.SendCustomEvent ("Hints_"+level);
		Spil.Instance.SendCustomEvent ("TotalHints");
	}

	//---------------------------
	public static void TrackReturnMap(string levelUnlocked, int numStars, int totalScore){
		Dictionary<string,string> data=new Dictionary<string, string>();
		data.Add("stars", numStars.ToString());
		data.Add("totalSscore", totalScore.ToString());
		Spil.Instance.SendCustomEvent (levelUnlocked+"_played",data);
	}

	//---------------------------
	public static void TrackEventSpecialPiece(string name, string level){
		Dictionary<string,string> data=new Dictionary<string, string>();
		data.Add("level", level);
		Spil.Instance.SendCustomEvent (name , data);
	}

	//---------------------------
	public static void LevelComplete(string name) {
		Spil.Instance.TrackLevelCompleteEvent (name);
	}

	//---------------------------
	public static void LevelFail(string name) {
		Spil.Instance.TrackLevelFailedEvent (name);
	}

	public static void UnlockAchievement(string id){
		XSocial.SetAchievement (id, 1);
	}

	#region methods IAP
	public static bool AvailableSetPrice(Text text, string id){
		MESSAGE_IAP message = MESSAGE_IAP.err_init;
		// Writes either the price or "---" into the text. It returns true only when IAP is
		// initialized and the product is available.
		text.text = XIapManager.GetPrizeById (id, out message);
		return message == MESSAGE_IAP.iap_ready;
	}

	//----------------------
	static string lastID = string.Empty;
	//target lastID is set as a static variable for how it's impleemnted inside the game
	public static void Buy(string id){
		// A non-empty lastID means a purchase is pending, so a second Buy returns silently until
		// ResponsePurchased clears it.
		if (!WrapperSpil.lastID.Equals (string.Empty))
			return;
		WrapperSpil.lastID = id;
		wrapper.waitingGui.SetActive (true);
		XIapManager.BuyProductByID (id, new XIapManager.IapResponsed (wrapper.ResponsePurchased));
	}

	//-----------------
	void ResponsePurchased(MESSAGE_IAP message, string idStore, string tr_id=null){
		if (message == MESSAGE_IAP.purchased) {
			Spil.Instance.TrackIAPPurchasedEvent (idStore, tr_id);
			var product = XIapManager.GetProductById (idStore);
			UnityEngine.Analytics.Analytics.Transaction(idStore, product.metadata.localizedPrice,
				product.metadata.isoCurrencyCode, tr_id, null);

			// The reward is chosen by lastID rather than by idStore. For example, "Hints_20" adds
			// 20 hints, and any other id only saves.
			if (WrapperSpil.lastID == "Hints_20"){
				Player.instance.hintsAvailable += 20;
			}
			if (WrapperSpil.lastID == "Hints_40"){
				Player.instance.hintsAvailable += 40;
			}
			if (WrapperSpil.lastID == "Disable_ADS"){
				Player.instance.adsDisabled = true;
			}
			Player.instance.saveGame.Save();
			ShopGui.RefreshAds ();
		} else {
			Spil.Instance.TrackIAPFailedEvent (message.ToString(), idStore);
		}
		// Reset for both success and failure, which allows Buy again and hides the overlay.
		WrapperSpil.lastID = string.Empty;
		wrapper.waitingGui.SetActive (false);
	}

	//----------------------
	public static void RestoreIAPP(){
		// Replaces XIapManager's shared callback, so later purchase responses also go to
		// ResponseRestore.
		XIapManager.RestoreIAP (new XIapManager.IapResponsed(wrapper.ResponseRestore));
	}

	//----------------
	void ResponseRestore(MESSAGE_IAP message, string idStore, string tr_id = null){
		// Every restored purchase disables ads, whichever product id it carries.
		if (message == MESSAGE_IAP.purchased) {
			Spil.Instance.TrackIAPRestoredEvent (idStore, tr_id, string.Empty);
			Player.instance.adsDisabled = true;
			Player.instance.saveGame.Save();
			ShopGui.RefreshAds ();
		} else {
			Spil.Instance.TrackIAPFailedEvent (message.ToString(), idStore);
		}
	}

	#endregion
}
