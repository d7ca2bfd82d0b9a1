using UnityEngine;

// One touch as INPUT hands it to its validation function, which may rewrite it
public class TOUCH
{
    public TouchPhase phase;
    public Vector2 position;
}
