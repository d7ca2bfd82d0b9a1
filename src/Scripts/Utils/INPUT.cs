using System.Collections.Generic;
using UnityEngine;

// The game's touch-or-mouse input. The device's touches are used when there are any, otherwise the mouse is a
// single touch (button down = Began, held = Moved, released = Ended). The input is read once a frame and passed
// through the validation function, if one is set (the tutorial filters and rewrites the touches with it).
// MousePosition is the first touch as validated; MousePositionWithoutOffset is where it really is.
public static class INPUT
{
    public delegate bool ValidationFunction(ref TOUCH[] touches, ref int touchCount, ref Vector2 mousePos, ref TouchPhase mouseClickPhase);

    public static bool LOCK_INPUT = false;

    const int MOUSE_ID = -1;

    static ValidationFunction validationFunction = null;

    // this frame's input
    static int frame = -1;
    static TOUCH[] touches = new TOUCH[] { new TOUCH() };
    static int touchCount = 0;
    static Vector2 rawPosition = Vector2.zero;
    static Vector2 dragValue = Vector2.zero;
    static float pinchValue = 1f;

    // where each finger (and the mouse) was the last frame the input was read
    static Dictionary<int, Vector2> lastPositions = new Dictionary<int, Vector2>();

    public static void SetValidationFunction(ValidationFunction function)
    {
        validationFunction = function;
    }

    public static bool GetTouchDown()
    {
        Read();
        return TouchCount() > 0 && touches[0].phase == TouchPhase.Began;
    }

    public static bool GetTouchUp()
    {
        Read();
        return TouchCount() > 0 && touches[0].phase == TouchPhase.Ended;
    }

    public static bool IsTouching()
    {
        Read();
        return TouchCount() > 0 && touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled;
    }

    public static int TouchCount()
    {
        Read();
        return LOCK_INPUT ? 0 : touchCount;
    }

    public static Vector2 MousePosition()
    {
        Read();
        return touches[0].position;
    }

    public static Vector2 MousePositionWithoutOffset()
    {
        Read();
        return rawPosition;
    }

    // Pixels the first touch moved since the last frame
    public static Vector2 GetDragValue()
    {
        Read();
        return LOCK_INPUT ? Vector2.zero : dragValue;
    }

    // Distance between the first two touches this frame over the one the frame before (1 = no change)
    public static float GetPinchValue()
    {
        Read();
        return LOCK_INPUT ? 1f : pinchValue;
    }

    static void Read()
    {
        int now = Time.frameCount;
        if (now == frame)
            return;
        bool nextFrame = now == frame + 1;
        frame = now;

        Dictionary<int, Vector2> positions = new Dictionary<int, Vector2>();
        int count = Input.touchCount;
        bool mouse = count == 0;
        TOUCH[] read;
        Vector2[] deltas;
        Vector2 last;

        if (!mouse)
        {
            read = new TOUCH[count];
            deltas = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                Touch touch = Input.GetTouch(i);
                read[i] = new TOUCH();
                read[i].phase = touch.phase;
                read[i].position = touch.position;
                if (touch.phase == TouchPhase.Began)
                    deltas[i] = Vector2.zero;
                else if (nextFrame && lastPositions.TryGetValue(touch.fingerId, out last))
                    deltas[i] = touch.position - last;
                else
                    deltas[i] = touch.deltaPosition;
                positions[touch.fingerId] = touch.position;
            }
        }
        else
        {
            read = new TOUCH[] { new TOUCH() };
            deltas = new Vector2[] { Vector2.zero };
            Vector2 mousePosition = Input.mousePosition;
            read[0].position = mousePosition;
            count = 1;
            if (Input.GetMouseButtonDown(0))
                read[0].phase = TouchPhase.Began;
            else if (Input.GetMouseButtonUp(0))
                read[0].phase = TouchPhase.Ended;
            else if (Input.GetMouseButton(0))
                read[0].phase = TouchPhase.Moved;
            else
            {
                read[0].phase = TouchPhase.Canceled;
                count = 0;
            }
            if (read[0].phase != TouchPhase.Began && nextFrame && lastPositions.TryGetValue(MOUSE_ID, out last))
                deltas[0] = mousePosition - last;
            positions[MOUSE_ID] = mousePosition;
        }
        lastPositions = positions;
        rawPosition = read[0].position;

        pinchValue = 1f;
        if (count >= 2)
        {
            float distance = (read[0].position - read[1].position).magnitude;
            float lastDistance = ((read[0].position - deltas[0]) - (read[1].position - deltas[1])).magnitude;
            if (lastDistance > 0.0001f)
                pinchValue = distance / lastDistance;
        }

        if (LOCK_INPUT)
            count = 0;
        else if (validationFunction != null)
        {
            Vector2 mousePos = read[0].position;
            TouchPhase mouseClickPhase = read[0].phase;
            TouchPhase readPhase = mouseClickPhase;
            if (!validationFunction(ref read, ref count, ref mousePos, ref mouseClickPhase))
                count = 0;
            if (read == null || read.Length == 0)
            {
                read = new TOUCH[] { new TOUCH() };
                read[0].position = rawPosition;
                read[0].phase = TouchPhase.Canceled;
                count = 0;
            }
            else if (mouse)
            {   // the mouse as the function rewrote it, if it did so through mousePos / mouseClickPhase
                if (mousePos.x != rawPosition.x || mousePos.y != rawPosition.y)
                    read[0].position = mousePos;
                if (mouseClickPhase != readPhase)
                    read[0].phase = mouseClickPhase;
            }
            count = Mathf.Max(0, Mathf.Min(count, read.Length));
        }
        touches = read;
        touchCount = count;

        if (count > 0 && touches[0].phase != TouchPhase.Began && touches[0].phase != TouchPhase.Canceled)
            dragValue = deltas[0];
        else
            dragValue = Vector2.zero;
        if (count < 2)
            pinchValue = 1f;
    }
}
