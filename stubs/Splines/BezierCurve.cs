// Stand-in for the Bezier curve component the road tiles carry: one Bezier curve over its control
// points (in the object's local space; it starts at the first and ends at the last), read in
// world space with t from 0 to 1.
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
    const int LengthSamples = 64;

    public Vector3[] points =
    {
        new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f)
    };

    public Vector3 GetPoint(float t)
    {
        return transform.TransformPoint(Evaluate(points, Mathf.Clamp01(t)));
    }

    /// <summary>The derivative at t, in world space.</summary>
    public Vector3 GetVelocity(float t)
    {
        t = Mathf.Clamp01(t);
        int n = points.Length - 1;
        if (n < 1) return Vector3.zero;
        var diffs = new Vector3[n];
        for (int i = 0; i < n; i++) diffs[i] = n * (points[i + 1] - points[i]);
        return transform.TransformVector(Evaluate(diffs, t));
    }

    public Vector3 GetDirection(float t)
    {
        return GetVelocity(t).normalized;
    }

    /// <summary>The world length, measured by sampling.</summary>
    public float Length
    {
        get
        {
            float length = 0f;
            Vector3 prev = GetPoint(0f);
            for (int i = 1; i <= LengthSamples; i++)
            {
                Vector3 next = GetPoint((float)i / LengthSamples);
                length += Vector3.Distance(prev, next);
                prev = next;
            }
            return length;
        }
    }

    // De Casteljau: repeated blends of neighbouring points.
    static Vector3 Evaluate(Vector3[] controls, float t)
    {
        if (controls == null || controls.Length == 0) return Vector3.zero;
        var p = (Vector3[])controls.Clone();
        for (int k = p.Length - 1; k > 0; k--)
            for (int i = 0; i < k; i++) p[i] = Vector3.LerpUnclamped(p[i], p[i + 1], t);
        return p[0];
    }
}
