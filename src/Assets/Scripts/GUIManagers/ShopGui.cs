/*
 * Runs the shop panel as a scene singleton. Static calls reparent it onto a given canvas and show
 * prices for three purchasable items. While there is no network connection, the price buttons and
 * the rewarded-video button are disabled. Each frame, Update tracks the connection, turning the
 * video button back on and initializing purchases once it returns, and shows a minutes:seconds
 * countdown until the next rewarded video. A finished video grants one hint and starts a
 * five-minute wait, saved with the player's data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;

public class ShopGui : MonoBehaviour
{
	public static ShopGui instance;
	public Animator anim;

	public Text timerTooltipText;
	public GameObject timerTooltip;

	public Image watchAdButton;
	public Sprite inactiveButton;

	public Text price20;
	public Text price40;
	public Text priceAds; 
	public GameObject buttonBuyAds;
	public GameObject removeAdsOwned;

	bool isOpen;
	private string locNewVideo;
	private bool connected;

	private void Awake()
	{
		instance = this;

		// The "[#]" placeholder is stripped so Update can append the countdown directly after the
		// localized label.
		locNewVideo = Localization.getText("RCCE.Shop.New_video_in");
		locNewVideo = locNewVideo.Replace("[#]", string.Empty);

		// Overwrites any inspector value with the parent of the remove-ads price label.
		buttonBuyAds = priceAds.transform.parent.gameObject;
	}

	public static void OpenShop(GameObject canvas)
	{
		// SetAsLastSibling makes the shop draw above the canvas's other children. The position is
		// then set in screen pixels to the centre of the screen.
		instance.transform.SetParent(canvas.transform, true);
		instance.transform.SetAsLastSibling();

		Vector3 targetPos = Vector3.zero;
		targetPos.x = Screen.width * 0.5f;
		targetPos.y = Screen.height * 0.5f;
		instance.transform.position = targetPos;

		instance.anim.Play("Open");
		instance.isOpen = true;
		ShopGui.RefreshAds(); 
		ShopGui.SetButtonShop(instance.price20, "Hints_20");
		ShopGui.SetButtonShop(instance.price40, "Hints_40");
		ShopGui.SetButtonShop(instance.priceAds, "Disable_ADS");

		instance.connected = WrapperSpil.IsConnected();

		if ( instance.connected == false)
        {
			instance.NoNetwork();
        }

		// StoreResponsed fills in the three prices again once purchases report ready.
		if (instance.connected && !XIapManager.IsInitialized())
			XIapManager.InitializeIap(StoreResponsed);
	}

	
	public static void RefreshAds()
	{
		if (instance == null)
			return;

		Player player = Player.instance;
		instance.removeAdsOwned.SetActive(player.adsDisabled);
		instance.buttonBuyAds.SetActive(!player.adsDisabled);
	}


	public static void StoreResponsed(MESSAGE_IAP message, string id = null, string tr_id = null) {
		if (message == MESSAGE_IAP.iap_ready)
		{
			ShopGui.SetButtonShop(instance.price20, "Hints_20");
			ShopGui.SetButtonShop(instance.price40, "Hints_40");
			ShopGui.SetButtonShop(instance.priceAds, "Disable_ADS");
		}
	}

	/// <summary>
	/// When the price can't be set, the enclosing Button is disabled and the label's parent Image
	/// shows the inactive sprite.
	/// </summary>
	private static void SetButtonShop(Text text, string idIAPP)
	{
		bool avaliableIAPP = WrapperSpil.AvailableSetPrice(text, idIAPP);
		if (!avaliableIAPP)
		{
			Button currentButton = text.gameObject.GetComponentInParent<Button>();
			currentButton.enabled = false;
			
			Image imgAux = text.transform.parent.GetComponent<Image>();
			imgAux.overrideSprite = instance.inactiveButton;
		}
	}

	private static void DisableButton(Text text)
    {
		text.text = "---";
		Button btnAux = text.gameObject.GetComponentInParent<Button>();
		btnAux.enabled = false;

		Image imgBtnAux = btnAux.transform.GetComponent<Image>();
		imgBtnAux.overrideSprite = instance.inactiveButton;
	}

	private void NoNetwork()
    {
		watchAdButton.overrideSprite = inactiveButton;
		timerTooltip.gameObject.SetActive(false);
		watchAdButton.GetComponent<Button>().interactable = false;

		DisableButton(price20);
		DisableButton(price40);
		DisableButton(priceAds);
	}

	public static void CloseShop()
	{
		instance.anim.Play("Close");
		instance.isOpen = false;
	}

	public static bool IsOpen()
	{
		return instance.isOpen;
	}
 
	private void Update()
	{
		// While connected, a timeOfNextVideoAvailable in the past shows the video button normally.
		// Otherwise the button is greyed and the tooltip shows the remaining time.
		if (connected)
		{
			// WatchAD update logic
			if (Player.instance.timeOfNextVideoAvailable.CompareTo(DateTime.Now) < 0)
			{
				watchAdButton.overrideSprite = null;
				timerTooltip.gameObject.SetActive(false);
			}
			else
			{
				TimeSpan span = Player.instance.timeOfNextVideoAvailable - DateTime.Now;
				watchAdButton.overrideSprite = inactiveButton;

				// Minutes and Seconds are components, not totals, padded to two digits: 2 min 5 s
				// gives "02:05". The five-minute wait set by VideoWatched keeps hours out of that
				// path.
				string time = span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
				timerTooltipText.text = locNewVideo + time;
				timerTooltip.gameObject.SetActive(true);
			}

			// Losing the connection greys everything through NoNetwork. The assignment below then
			// makes connected false, so this runs once per loss.
			if (!WrapperSpil.IsConnected())
			{
				NoNetwork();
			}
		}
		else if(WrapperSpil.IsConnected()) // We are connected and weren't connected before
        {
			watchAdButton.overrideSprite = null;
			watchAdButton.GetComponent<Button>().interactable = true;
			XIapManager.InitializeIap(StoreResponsed);
		}
        connected = WrapperSpil.IsConnected();
	
	}

	public void CloseShopButton()
	{
		CloseShop();
		GuiSfx.PlayButtonSfx();
	}

	public void VideoWatched(bool reward)
	{
		if (reward == true)
		{
			Player player = Player.instance;
			// Rewards only when the callback passes true. The next video opens five minutes from
			// now and the hint count rises by one, and both are saved at once.
			player.timeOfNextVideoAvailable = DateTime.Now.AddMinutes(5);
			player.hintsAvailable++;
			player.saveGame.Save();
		}
	}

	public void WatchAdButton()
	{
		// A visible countdown tooltip marks the cooldown, so a press during it only plays the
		// error sound.
		if (!timerTooltip.activeInHierarchy)
		{
			GuiSfx.PlayButtonSfx();
			WrapperSpil.RequestVideoADV(VideoWatched);
		}
		else
			GuiSfx.PlayErrorSfx();
	}

	public void BuySmallHintPackButton()
	{
		GuiSfx.PlayButtonSfx();
		WrapperSpil.Buy("Hints_20");
	}

	public void BuyBigHintPackButton()
	{
		GuiSfx.PlayButtonSfx();
		WrapperSpil.Buy("Hints_40");
	}

	public void BuyRemoveAdsButton()
	{
		GuiSfx.PlayButtonSfx();
		WrapperSpil.Buy("Disable_ADS");
	}
}
