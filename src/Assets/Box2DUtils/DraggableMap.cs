/*
 * Pans a map RectTransform horizontally. Touch drags move it, and the last drag step carries on as
 * decaying inertia after release. Its x position is clamped to the bounds computed by InitBounds.
 * A scripted move started by MoveToPosition takes over LateUpdate until its GradualValue finishes,
 * skipping drag input and clamping meanwhile.
 */
using UnityEngine;

public class DraggableMap : MonoBehaviour {

	public RectTransform map;
	public float friction = 100f;

	Vector2 bounds = Vector2.zero;

	bool dragging = false;
	float inertia = 0f;

	//for animations
	public bool validClick;

	bool movingToDesiredPosition;
    GradualValue automaticMovementPos = new GradualValue();
    public System.Func<bool> onAutomaticMovementEnd = null;

	void Start () 
	{
		automaticMovementPos.useSmoothstep = true;
		automaticMovementPos.updateUsingUnscaledTime = true;
	}

	public void InitBounds()
	{
		float scaleFactor = 1f / GetComponentInChildren<Canvas>().scaleFactor;
		// Dividing by scaleFactor multiplies by the canvas scale. For example, width 2000, canvas
		// scale 0.5 and screen 800 give -1000+800 = -200, so x stays within -200..0.
		bounds.x = -map.rect.size.x / scaleFactor + Screen.width; 
		bounds.y = 0f;
	}

	void LateUpdate () 
	{
		Vector3 mapPos = map.transform.position;
		
        // --- if it's moving to a desired position, do that and exit
        if (movingToDesiredPosition)
        {
            automaticMovementPos.Update();
            mapPos.x = automaticMovementPos.value;
            map.transform.position = mapPos;

            if (! automaticMovementPos.IsInTransition())
            {
                movingToDesiredPosition = false;
                if(onAutomaticMovementEnd != null) onAutomaticMovementEnd.Invoke();
            }

			validClick = false;
            return;
        }


        // --- if we're dragging the mouse, update map pos
        if (dragging)
		{
            if (INPUT.GetTouchUp())
            {
                dragging = false;
            }
            else if(INPUT.IsTouching())
			{
				float dragValue = INPUT.GetDragValue().x;
                map.transform.Translate(Vector3.right * dragValue);

				// The last per-frame drag step becomes the release velocity.
				inertia = dragValue;

				if(Mathf.Abs(dragValue) > 0.5f)
				{
					validClick = false;
				}
            }
        }
		else if(INPUT.GetTouchDown() && ! OptionsGUI.OPEN && ! ShopGui.IsOpen()) 
		{
			dragging = true;
			validClick = true;
			inertia = 0f;
        }

		// --- if we're not dragging the map, do inertia
		mapPos = map.transform.position;

		if(! dragging && !Mathf.Approximately(inertia, 0f))
		{
			mapPos.x += inertia;

			// Inertia is added per frame and decays linearly. At 10 with friction 100 and 0.02s
			// frames, it loses 2 per frame and stops after five frames.
			inertia = Mathf.MoveTowards(inertia, 0f, friction * Time.deltaTime);
		}

		// --- keep boundaries
		mapPos.x = Mathf.Clamp(mapPos.x, bounds.x, bounds.y);
		map.transform.position = mapPos;
	}
	
	public void MoveToPosition(float fromX, float toX, float time, float delay)
    {
        // Both ends are clamped here because LateUpdate skips clamping during automatic movement.
        automaticMovementPos.SetValue(Mathf.Clamp(fromX, bounds.x, bounds.y));
        automaticMovementPos.TransitionToValue(Mathf.Clamp(toX, bounds.x, bounds.y), time, delay);
        movingToDesiredPosition = true;
    }

}
