/*
 * The base class for states. Its enter, active and exit hooks are empty virtual methods for
 * subclasses to override.
 */
using UnityEngine;

public class TALRORA_State : MonoBehaviour
{
    public virtual void OnEnterState(TALRORA_TransitionParameters parameters)
    {

    }

    public virtual void OnActiveState()
    {

    }
        
    public virtual void OnExitState(int nextState)
    {

    }
}
