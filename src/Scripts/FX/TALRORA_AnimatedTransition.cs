/*
 * Plays a named clip on the target object's Animation component, sped up or slowed so it fills the
 * transition's in or out time. Progress updates are ignored because the clip runs by itself.
 */
using UnityEngine;

public class TALRORA_AnimatedTransition : TALRORA_Transition
{
    public GameObject TargetObject;
    public string AnimationToPlay;

    private Animation targetAnimation;

    public TALRORA_AnimatedTransition()
    {
    }

    public void Start()
    {
        // Start must run before OnStartTransition, which reads this cached component.
        targetAnimation = TargetObject.GetComponent<Animation>();
        Debug.Log(targetAnimation);
    }

    public override void OnStartTransition(SerializableTransition transitionInfo, TransitionEffectType type)
    {
        float totalTime = 0.0f;

        switch (type)
        {
            case TransitionEffectType.InTransition:
                totalTime = transitionInfo.inTransitionTime;
                break;
            case TransitionEffectType.OutTransition:
                totalTime = transitionInfo.outTransitionTime;
                break;
        }

        // Speed is clip length over transition time, so a 2-second clip in a 0.5-second transition
        // plays at speed 4.
        float animSpeed = targetAnimation[AnimationToPlay].length / totalTime;

        targetAnimation[AnimationToPlay].speed = animSpeed;
        targetAnimation.Play(AnimationToPlay, PlayMode.StopAll);
    }

    public override void UpdateTransition(float normalizedTime)
    {
    }
}
