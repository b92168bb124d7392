using UnityEngine;

/// <summary>
/// Holds the left and right curves for an intersection; it has no behaviour of its own.
/// </summary>
public class IntersectionBezierSwitcher : MonoBehaviour
{
	public BezierCurve leftSpline, rightSpline;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
