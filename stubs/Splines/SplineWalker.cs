// Stand-in for the spline walker the bus, the animals and the kids carry: moves its object along
// its BezierCurve at `speed` world units a second (negative goes back), keeps `progress` in 0..1,
// and at the end goes on along `nextSpline` when one is queued.
using UnityEngine;

public class SplineWalker : MonoBehaviour
{
    public BezierCurve spline;
    public BezierCurve nextSpline;
    public float speed;
    [Range(0f, 1f)]
    public float progress;
    /// <summary>Turns the object to face along the curve as it walks.</summary>
    public bool lookForward;

    void Update()
    {
        if (spline == null) return;
        float length = spline.Length;
        progress += length > 0f ? speed * Time.deltaTime / length : (speed > 0f ? 1f : speed < 0f ? -1f : 0f);
        if (progress > 1f && nextSpline != null && nextSpline != spline)
        {
            // The distance left over past the end is walked on the next curve.
            float over = (progress - 1f) * length;
            spline = nextSpline;
            nextSpline = null;
            float nextLength = spline.Length;
            progress = nextLength > 0f ? over / nextLength : 0f;
        }
        progress = Mathf.Clamp01(progress);
        transform.position = spline.GetPoint(progress);
        if (lookForward) transform.LookAt(transform.position + spline.GetDirection(progress));
    }
}
