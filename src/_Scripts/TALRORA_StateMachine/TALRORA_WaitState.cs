/*
 * Each time this state's object is enabled, waits WaitTime seconds, then requests NextTransition
 * by index.
 */
using UnityEngine;
using System.Collections;

public class TALRORA_WaitState : TALRORA_State
{
    public float WaitTime;
    public int NextTransition;

    void OnEnable()
    {
        StartCoroutine(WaitSecs());
    }

    IEnumerator WaitSecs()
    {
        yield return new WaitForSeconds(WaitTime);
        TALRORA_StatesManager.instance.StartTransition(NextTransition);
    }
}
