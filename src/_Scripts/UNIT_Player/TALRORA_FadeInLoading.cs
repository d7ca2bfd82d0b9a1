/*
 * Awake makes the quad fully transparent but keeps its color. OnStartTransition does nothing, and
 * the other hooks keep the base class's empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class TALRORA_FadeInLoading : TALRORA_Transition
{
    public Image quad;
    public Color fadeColor;

    void Awake()
    {
        Color fadedColor = quad.color;
        fadedColor.a = 0;
        quad.color = fadedColor;
    }

    public override void OnStartTransition(SerializableTransition transitionInfo, TransitionEffectType type)
    {
    }
}
