using UnityEngine;

// A value that jumps (SetValue) or moves to a target over a time, after an optional delay.
public class GradualValue
{
    public bool useSmoothstep = false;
    public bool updateUsingUnscaledTime = false;
    public float value = 0f;

    float from;
    float to;
    float duration;
    float time;
    bool inTransition = false;

    public void SetValue(float v)
    {
        value = v;
        inTransition = false;
    }

    public void TransitionToValue(float target, float duration, float delay = 0f)
    {
        from = value;
        to = target;
        this.duration = duration;
        time = -delay;
        inTransition = true;
    }

    // Advances the transition by this frame's time and returns the current value
    public float Update()
    {
        if (!inTransition)
            return value;

        time += updateUsingUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (time < 0f)
            return value;

        float t = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
        if (useSmoothstep)
            t = Mathf.SmoothStep(0f, 1f, t);

        value = from + (to - from) * t;
        if (time >= duration)
        {
            value = to;
            inTransition = false;
        }
        return value;
    }

    public bool IsInTransition()
    {
        return inTransition;
    }
}
