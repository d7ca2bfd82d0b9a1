/*
 * Serializable asset listing in-app products, each with its type, store-specific ids and simulated
 * ownership and price settings.
 */
using UnityEngine;

using UnityEngine.Purchasing;

public class IAPScriptable : ScriptableObject
{
	public XIapElement[] xiap_element;
	public string id_iap_manager = "set name project";
}

/*
 * Classe per l'impostazione dell IAP
 */
[System.Serializable]
public class XIapElement
{
	public string _id;
	public ProductType _type;
	public bool _sim_owned;
	public string _id_apple = "##";
	public string _id_google_play = "##";

	public string _sim_price = "0.99$";
}
