/*
 * Shifts the hills opposite to this object's movement from its start position, scaled per axis.
 * Moving 10 units right with factor 0.5 puts the hills at local x = -5. It runs in LateUpdate,
 * after the frame's movement.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
	public Transform hills;
	public float hillParallaxFactorX = 0.5f;
	public float hillParallaxFactorY = 0.5f;

	Transform _transform;
	Vector3 _horizon;
	Vector3 _hillsPos = new Vector3();
	
	// Use this for initialization
	void Start ()
	{
		_transform = transform;
		_horizon = _transform.position;
	}

	void LateUpdate()
	{
		_hillsPos.Set((_horizon.x - _transform.position.x) * hillParallaxFactorX, (_horizon.y - _transform.position.y) * hillParallaxFactorY, 0);
		hills.localPosition = _hillsPos;
	}
}
