/*
 * The base class for transition effects. Every hook is an empty virtual method, so subclasses
 * override only the ones they need, such as UpdateTransition with its normalized time.
 */
using UnityEngine;

public class TALRORA_Transition : MonoBehaviour
{
    public virtual void OnStartTransition(SerializableTransition transitionInfo, TransitionEffectType type)
    {

    }

    public virtual void UpdateTransition(float normalizedTime)
    {

    }

    public virtual void OnEndTransition()
    {

    }

    public virtual void OnLoadingProgress(float progress)
    {

    }

    public virtual void OnLoadingComplete()
    {

    }
}
