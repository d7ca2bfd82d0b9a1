/*
 * Each left click or tap while this component updates requests NextTransition.
 */
using UnityEngine;

public class TALRORA_TapState : TALRORA_State
{
    public int NextTransition;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            TALRORA_StatesManager.instance.StartTransition(NextTransition);
        }
    }
}
