/*
 * Fades the quad up to full opacity and fades the music out, both driven by the same normalized
 * time. Awake hides the quad. OnStartTransition turns the quad on, using fadeColor at zero alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class TALRORA_FadeOutEffectMusic : TALRORA_Transition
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
        quad.gameObject.SetActive(true);
        Color fadedColor = fadeColor;
        fadedColor.a = 0;
        quad.color = fadedColor;
    }

    public override void UpdateTransition(float normalizedTime)
    {
        Color curColor = quad.color;
        curColor.a = normalizedTime;
        quad.color = curColor;
		MusicManager.FadeOut(normalizedTime);
    }
}
