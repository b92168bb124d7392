/*
 * Loops the object along MoveDirection. Each frame it moves one step, and once the summed steps
 * pass ChunkSize it snaps back to the position Start recorded.
 */
using UnityEngine;

public class Mover : MonoBehaviour
{
	#region Variables
	public Vector3 MoveDirection;
	public float Speed;
	public float ChunkSize;
	public static float SpeedMultiplier = 1f;

	private Transform _transform;
	private Vector3 startpos;
	private float magnitude;
	#endregion

	#region API
	void Start()
	{
		_transform = transform;
		startpos = _transform.position;
	}

	void Update()
	{
		// The step is per frame, not per second: Speed 5 gives 0.05 units a frame. The static
		// multiplier scales every Mover at once.
		float tempSpeed = Speed * 0.01f * SpeedMultiplier;
		_transform.Translate(MoveDirection.normalized * tempSpeed);

		magnitude += tempSpeed;
		if (magnitude > ChunkSize)
		{
			magnitude = 0;
			_transform.position = startpos;
		}
	}

	public void ResetPosition()
	{
		_transform.position = startpos;
	}
	#endregion
}
