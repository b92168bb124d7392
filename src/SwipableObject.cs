/*
 * Tracks pointer movement in world space while pressed. On release it passes the last movement
 * delta to the overridable DoSwipe, then clears all tracking state.
 */
using UnityEngine;

public class SwipableObject : MultiTouchButton
{
	bool isPressing = false;

	Vector3 currentSwipe = Vector3.zero;
	Vector3 previousPosition = Vector3.zero;
	Vector3 currentPosition = Vector3.zero;

	public override void Update()
	{
		base.Update();

		if (isPressing && Camera.main.ScreenToWorldPoint(Input.mousePosition) != currentPosition)
		{
			previousPosition = currentPosition;
			currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// Only x and y of the step between the two latest distinct samples are kept, so a drag
			// that slows at the end reports that final small step.
			currentSwipe = new Vector3(currentPosition.x - previousPosition.x, currentPosition.y - previousPosition.y);
		}
	}

	public override void OnTouchDown()
	{
		base.OnTouchDown();
		isPressing = true;
	}

	public override void OnTouchUp()
	{
		base.OnTouchUp();

		if (isPressing)
		{ 
			isPressing = false;
			DoSwipe(currentSwipe);
		}

		currentSwipe = Vector3.zero;
		previousPosition = Vector3.zero;
		currentPosition = Vector3.zero;
	}

	protected virtual void DoSwipe(Vector3 swipe)
	{
	}
}
