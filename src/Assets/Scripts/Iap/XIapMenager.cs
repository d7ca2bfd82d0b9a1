using UnityEngine;
using UnityEngine.Purchasing;
using System;

/*
 * Gestore Acquisti - Media/Store
 */
[System.Serializable]
public class XIapManager : IStoreListener
{
	public static string NAME_SCRIPTABLE_OBJ = "XIAP";
	/// <summary>
	/// The instance is created eagerly and every static entry point works on it, so only one
	/// callback is registered at a time.
	/// </summary>
	static XIapManager s_xiap_manager = new XIapManager();

	public IAPScriptable m_iap_data;
	/// <summary>
	/// The controller and extension provider are static. IsInitialized needs both, so a second
	/// instance would see the same store state.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;
	public delegate void IapResponsed(MESSAGE_IAP message, string id=null, string tr_id=null);
	public IapResponsed m_IapResponsed;

	public static string kProductIDConsumable =  "consumable";
	public static string kProductIDNonConsumable =  "nonconsumable";
	public static string kProductIDSubscription =  "subscription";
	public static string const_void ="##";
	GameObject m_go_utility;

	/// <summary>
	/// Returned singleton instance Iap menager system
	/// </summary>
	public static XIapManager singleton()
	{
		return s_xiap_manager;
	}

	/// <summary>
	/// Setups the Iap utility class
	/// </summary>
	void SetupUtility()
	{
		if(m_go_utility == null)
		{
			m_go_utility = new GameObject("XIapUtility");
			m_go_utility.AddComponent<XIapUtility>();
		}
	}

	/// <summary>
	/// intializime il sistema di gestione delle IAP
	/// </summary>
	/// <param name="iapPurchased">iap in attesa di risultati - corrente</param>
	public static void InitializeIap(IapResponsed iapPurchased = null)
	{
		// Each call replaces the previous callback. Passing nothing clears it, so later init
		// results go unreported.
		s_xiap_manager.m_IapResponsed = iapPurchased;

		if (s_xiap_manager.m_iap_data == null) 
		{
			// The asset is looked up by NAME_SCRIPTABLE_OBJ in a Resources folder. A value set in
			// the inspector is kept and not reloaded.
			s_xiap_manager.m_iap_data = Resources.Load<IAPScriptable>(NAME_SCRIPTABLE_OBJ);;
		}


		if (s_xiap_manager.m_iap_data == null) 
		{
			Debug.Log ("non sono stati trovati gli asset che determiano le IAP dell' App . Controlla esistenza del file 'data/XIAP' in Resources");
			if (s_xiap_manager.m_IapResponsed != null)
				s_xiap_manager.m_IapResponsed (MESSAGE_IAP.err_init, XIapManager.NAME_SCRIPTABLE_OBJ);
			return;
		}

		if(m_StoreController == null)
		{
			s_xiap_manager.InitializePurchasing();
		}
		else
		{
			if (s_xiap_manager.m_IapResponsed != null)
				s_xiap_manager.m_IapResponsed (MESSAGE_IAP.err_init);
		}
	}

	/// <summary>
	/// Initializings the IAP purchasing
	///  In Assets/XUtils/Iap/Resources/
	///  - Creare un Asset di tipo IAPScriptable
	///  - popolarlo con gli item 
	/// </summary>
	public void InitializePurchasing() 
	{
		Debug.Log("InitializePurchasing");
		// A second call after success only re-reports iap_ready and does not rebuild the
		// catalogue.
		if (IsInitialized())
		{
			if (this.m_IapResponsed != null)
				this.m_IapResponsed (MESSAGE_IAP.iap_ready);
			return;
		}

		XIapElement[] listIap = m_iap_data.xiap_element;
		// An empty or missing list returns without invoking the callback, so no init message ever
		// arrives.
		if (listIap == null || listIap.Length <= 0)
		{
			Debug.Log ("Non Ho IAP DEFINITI");
			return; 
		}

		var module = StandardPurchasingModule.Instance();

		var builder = ConfigurationBuilder.Instance(module);

		
		
		for(int i=0; i < listIap.Length; i++)
		{

			XIapElement iap = listIap[i];

			// "##" means "same as _id": Apple gets _id unchanged and Google Play gets it
			// lower-cased. For example, _id "Hints_20" gives Apple "Hints_20" and Google Play
			// "hints_20". The element is modified in place, so the asset's values change too.
			if (iap._id_apple == XIapManager.const_void)
				iap._id_apple = iap._id;
			if (iap._id_google_play == XIapManager.const_void)
				iap._id_google_play = iap._id.ToLower();


			Debug.Log (" --- iap._id_apple::  "+iap._id_apple +"   iap._id_google_play :: " + iap._id_google_play);
			builder.AddProduct(iap._id, iap._type, new IDs{

				{ iap._id_apple, AppleAppStore.Name },
				{ iap._id_google_play, GooglePlay.Name }
			});
		}

		// Initialization is asynchronous. The result arrives later through OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// Makes an iap purchasing
	/// </summary>
	/// <param name="id">identifier of iap</param>
	/// <param name="iapPurchased">reference current holdfor responses</param>
	public static void BuyProductByID(string id, IapResponsed iapPurchased)
	{
		Debug.Log ("BuyProductByID 0 " + id);
		s_xiap_manager.m_IapResponsed = iapPurchased;
		s_xiap_manager.BuyProductByID (id);
	}

	/// <summary>
	/// Returned true if service is initialized
	/// </summary>
	public static bool IsInitialized()
	{
		// Both must be set. OnInitialized assigns the extension provider last, so this stays false
		// until the whole callback has run.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// Returned cost of iap item by product id
	/// </summary>
	/// <param name="productId">identifier iap item</param>
	/// <param name="message">message value of call handler</param>
	public static string GetPrizeById(string productId, out MESSAGE_IAP message)
	{
		// The out message is iap_ready only when a price is returned. Otherwise the text is "---"
		// and the message tells not-initialized apart from missing or unavailable.
		message = MESSAGE_IAP.iap_ready;
		if(IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			if(product !=null && product.availableToPurchase)
			{
				return product.metadata.localizedPriceString; 
			}
			message = MESSAGE_IAP.err_product_nofound;
			return "---";
		}
		message = MESSAGE_IAP.err_init;
		return "---";
		
	}
	/// <summary>
	/// Returns null both before initialization and for unknown or unavailable products, so callers
	/// must check.
	/// </summary>
	public static Product  GetProductById(string idStore)
	{
		if (!IsInitialized())
			return null;
		Product product = m_StoreController.products.WithID(idStore);
		if (product !=null && product.availableToPurchase)
			return product; 
		 return null;
	}

	/// <summary>
	/// Restores the IAP Service
	/// </summary>
	/// <param name="iapPurchased">echo result IAP</param>
	public static void RestoreIAP(IapResponsed iapPurchased)
	{
		Debug.Log ("RestoreIAP 0");
		s_xiap_manager.m_IapResponsed = iapPurchased;
		s_xiap_manager.RestorePurchases ();
	}

	/// <summary>
	/// Buy the product using its general identifier. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	void BuyProductByID(string productId)
	{
		Debug.Log ("BuyProductByID " + productId);
		// If Purchasing has been initialized ...
		try
		{
			if (IsInitialized()) 
			{
				// ... look up the Product reference with the general product identifier and the Purchasing 
				// system's products collection.
				Product product = m_StoreController.products.WithID(productId);

				// If the look up found a product for this device's store and that product is ready to be sold ... 
				if (product != null && product.availableToPurchase) 
				{
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
					// The outcome comes back later through ProcessPurchase or OnPurchaseFailed,
					// not from this call.
					m_StoreController.InitiatePurchase(product);
				}
				// Otherwise ...
				else 
				{
					// ... report the product look-up failure situation  
					Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					// The callback is invoked without a null check. The static overload assigns it
					// just before calling here.
					this.m_IapResponsed (MESSAGE_IAP.err_product_nofound, productId);
				}
			}
			// Otherwise ...
			else
			{
				// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
				// retrying initiailization.
				Debug.Log ("BuyProductID FAIL. Not initialized.");
				m_IapResponsed (MESSAGE_IAP.err_init, productId);

			}
		}
		catch(Exception e)
		{
			Debug.Log ("BuyProductID: FAIL. Exception during purchase. " + e);
			m_IapResponsed (MESSAGE_IAP.err_exception, productId);
		}
	}

	/// <summary>
	/// Listener metodo di inizializzazione andata a buon fine
	/// </summary>
	/// <param name="controller">Controller.</param>
	/// <param name="extensions">Extensions.</param>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
	{
		
		m_StoreController = controller;

		ProductCollection products = m_StoreController.products;
		foreach (Product dd in products.all) 
		{
			Debug.Log ("availableToPurchase:: "+dd.availableToPurchase+"\n"+
				"id :: "+dd.definition.id+"\n"+
				"id store :: "+ dd.definition.storeSpecificId+"\n"+
				"id iso :: "+ dd.metadata.isoCurrencyCode+"\n"+
				"hasReceipt :: "+dd.hasReceipt+"\n"+
				"receipt :: "+ dd.receipt+ "\n"+
				"transactionID::"+dd.transactionID+"\n"+
				"localizedPriceString ::"+dd.metadata.localizedPriceString+"\n"+
				"localizedTitle:: "+dd.metadata.localizedTitle+"\n"+"***********\n");
		}
		foreach(XIapElement iap in m_iap_data.xiap_element)
		{
			Product product = products.WithID(iap._id);
		}

		// Assigned after the controller so that IsInitialized only turns true once both are in
		// place, right before iap_ready is reported.
		m_StoreExtensionProvider = extensions;
		if (this.m_IapResponsed != null)
			this.m_IapResponsed (MESSAGE_IAP.iap_ready);
	}
	/// <summary>
	/// Listener metodo di inizializzazione con error
	/// </summary>
	/// <param name="error">Error.</param>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
		if (m_IapResponsed != null)
			m_IapResponsed (MESSAGE_IAP.err_init);
	}

	/// <summary>
	///  response of Buy the product using its general identifier. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
	/// </summary>
	/// <param name="args">Arguments.</param>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
	{
		Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		Debug.Log("transiction :: "+args.purchasedProduct.transactionID);
		// Pending leaves the transaction unfinished, and Unity IAP delivers it again later.
		// Complete finishes it for good, so the callback must grant the content before this
		// returns.
		if (m_IapResponsed == null)
			return PurchaseProcessingResult.Pending;
		m_IapResponsed (MESSAGE_IAP.purchased, args.purchasedProduct.definition.id, args.purchasedProduct.transactionID);
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// Listener of a failed purchase.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) 
	{
		Debug.Log (string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
				
		// Any reason other than user cancel or payment declined maps to err_transiction.
		MESSAGE_IAP message_response = MESSAGE_IAP.err_transiction;

		if (failureReason == PurchaseFailureReason.UserCancelled) {
			message_response = MESSAGE_IAP.err_user_cancelled;
		} else if (failureReason == PurchaseFailureReason.PaymentDeclined) {
			message_response = MESSAGE_IAP.err_payment_declined;
		}
		// Failures report the store-specific id, while ProcessPurchase reports the generic
		// definition id.
		m_IapResponsed (message_response, product.definition.storeSpecificId);
	}

	/// <summary>
	///  Restores the purchases.
	/// </summary>
	public void RestorePurchases()
	{
		Debug.Log ("ResoreIAP 1");
		// If Purchasing has not yet been set up ...
		if (!IsInitialized()) 
		{
			Debug.Log ("ResoreIAP Initialization non pass");
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
			Application.platform == RuntimePlatform.OSXPlayer) 
		{
			Debug.Log ("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => 
				{
					Debug.Log ("RestorePurchases continuing: " + result +
						". If no further messages, no purchases available to restore.");

					// Only a false result is reported. On success with nothing to restore, the
					// callback never fires.
					if (!result)
						m_IapResponsed (MESSAGE_IAP.err_restore_nosupport, "##");
				});
		} 
		// Otherwise ...
		else 
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);

			// Every other platform gets err_restore_nosupport with "##" as the id.
			m_IapResponsed (MESSAGE_IAP.err_restore_nosupport, "##");
		}
	}
}
