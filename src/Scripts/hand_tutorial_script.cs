/*
 * Moves a pointing-hand object in a straight line from a start point to an end point, driven by
 * the public animT, and plays a named Animator state for each gesture. StartAnimation picks the
 * clip, then resets the movement.
 */
using UnityEngine;

public class TutorialPointer : MonoBehaviour
{

	public TutorialSystem tutorialSystem;
	public enum Animations
	{
		POINT,
		TAP,
		DRAG_HAND,
		HIDE,
		PINCH,
		DRAG_AROUND,
		COUNT
	}

	public Animator animator;
	[HideInInspector]
	public float animT;

	Vector3 startPosition;
	Vector3 endPosition;

	// Use this for initialization
	void Start ()
	{
		Hide();
	}

	// Update is called once per frame
	void Update ()
	{
		UpdatePosition();
	}

	void UpdatePosition()
	{
		// animT is public and gets clamped here, so values outside 0..1 stop at the endpoints.
		animT = Mathf.Clamp01( animT );
		transform.position = Vector3.Lerp( startPosition, endPosition, animT );
	}

	public void StartAnimation( Animations anim, Vector3 startPos, Vector3 endPos )
	{
		// COUNT has no case, so passing it plays nothing but still resets the movement.
		switch (anim)
		{
			case Animations.POINT: animator.Play( "Point" ); break;
			case Animations.TAP: animator.Play( "Tap" ); break;
			case Animations.DRAG_HAND: animator.Play( "Drag" ); break;
			case Animations.PINCH: animator.Play("Pinch"); break;
			case Animations.DRAG_AROUND: animator.Play("DragAround"); break;
			case Animations.HIDE: animator.Play( "Hide" ); break;
		}

		SetMovement( startPos, endPos );
	}

	/// <summary>
	/// Snaps to startPos and sets animT back to 0, so the lerp restarts from the beginning.
	/// </summary>
	public void SetMovement( Vector3 startPos, Vector3 endPos )
	{
		animT = 0;
		transform.position = startPos;

		startPosition = startPos;
		endPosition = endPos;
	}

	public void SetStartPos( Vector3 pos )
	{
		startPosition = pos;
	}

	public void SetEndPos( Vector3 pos )
	{
		endPosition = pos;
	}

	public void Hide()
	{
		animator.Play( "Hide" );
	}
}
