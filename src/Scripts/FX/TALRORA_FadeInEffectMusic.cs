/*
 * Fades an Image overlay out from the fade colour while fading music in at the same progress, then
 * forces the music crossfade to finish.
 */
using UnityEngine;
using UnityEngine.UI;

public class TALRORA_FadeInEffectMusic : TALRORA_Transition
{
    public Image quad;
    public Color fadeColor;

    public TALRORA_FadeInEffectMusic()
    {
    }

    private void Awake()
    {
        Color newColor = quad.color;
        // The overlay starts transparent so it hides nothing before a transition.
        newColor.a = 0;

        quad.color = newColor;
    }

    public override void OnStartTransition(SerializableTransition transitionInfo, TransitionEffectType type)
    {
        quad.gameObject.SetActive(true);

        Color newColor = fadeColor;
        newColor.a = 1;
        quad.color = newColor;
    }
    
    public override void OnEndTransition() {
        MusicManager.ForceCrossfadeEnd();
    }
    
    public override void UpdateTransition(float normalizedTime)
    {
        Color newColor = quad.color;
        // Alpha falls as progress rises, so 0.25 gives alpha 0.75.
        newColor.a = 1 - normalizedTime;

        quad.color = newColor;
        
        MusicManager.FadeIn(normalizedTime);
    }
}
