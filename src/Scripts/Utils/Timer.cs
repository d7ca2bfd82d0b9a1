using UnityEngine;

// Counts down a duration; Update tells, once, when the time has run out.
public class Timer
{
    public enum Type
    {
        NORMAL
    }

    float duration;
    float elapsed;
    bool isRunning = false;

    public bool running
    {
        get { return isRunning; }
    }

    // 0 at Start, 1 when the time has run out
    public float progress
    {
        get
        {
            if (duration <= 0f)
                return isRunning ? 0f : 1f;
            return Mathf.Clamp01(elapsed / duration);
        }
    }

    public void Start(float duration, Type type = Type.NORMAL)
    {
        this.duration = duration;
        elapsed = 0f;
        isRunning = true;
    }

    // dt < 0: use Time.deltaTime. True only on the tick the time runs out.
    public bool Update(float dt = -1f)
    {
        if (!isRunning)
            return false;

        if (dt < 0f)
            dt = Time.deltaTime;

        elapsed += dt;
        if (elapsed >= duration)
        {
            elapsed = duration;
            isRunning = false;
            return true;
        }
        return false;
    }
}
