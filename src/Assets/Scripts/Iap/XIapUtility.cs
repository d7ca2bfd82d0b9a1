using UnityEngine;
using System.Collections;

/// <summary>
/// Gestore utility iap - Store wait Response
/// </summary>
public class XIapUtility : MonoBehaviour
{
	public static XIapUtility s_current; //dichiarazione istanza singleton

	IEnumerator coroutine; //Coroutine async

	public delegate void StoreResponsed (string p_id=null); //callback
	public StoreResponsed m_store_responsed; //current callback

	public string m_param_id; //param

	/// <summary>
	/// singleton
	/// </summary>
	void Awake()
	{
		s_current = this; //istanza current classe
		DontDestroyOnLoad(transform.gameObject);
	}

	/// <summary>
	///  examples *** ********* WaitFake ** create coroutine
	/// </summary>
	/// <param name="p_store_responsed">P_store_responsed.</param>
	/// <param name="p_id">P_identifier.</param>
	public static void WaitFake(StoreResponsed p_store_responsed, string p_id=null)
	{
		s_current.StartCoroutine (s_current.WaitAndRespond (UnityEngine.Random.Range (1.5f, 3.0f)));
		s_current.m_store_responsed = p_store_responsed;
		s_current.m_param_id = p_id;
	}

	/// <summary>
	/// async waiting r callback
	/// </summary>
	/// <returns>The and respond.</returns>
	/// <param name="p_wait_time">P_wait_time.</param>
	IEnumerator WaitAndRespond(float p_wait_time)
	{
		yield return new WaitForSeconds(p_wait_time);
		m_store_responsed (m_param_id);
	}
}
