// Stand-in for the spline-mesh library's Spline and SplineNode: a chain of cubic Bezier segments
// through the nodes (node i, its direction, the mirror of node i+1's direction, node i+1), in the
// spline's local space, with the length measured by sampling and the two change events.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SplineNode
{
    public Vector3 position;
    public Vector3 direction;
    [NonSerialized] internal Spline owner;

    SplineNode() { }

    public SplineNode(Vector3 position, Vector3 direction)
    {
        this.position = position;
        this.direction = direction;
    }

    public void SetPosition(Vector3 p)
    {
        position = p;
        if (owner != null) owner.CurveChanged.Invoke();
    }

    public void SetDirection(Vector3 d)
    {
        direction = d;
        if (owner != null) owner.CurveChanged.Invoke();
    }
}

public class Spline : MonoBehaviour
{
    /// <summary>An event with listeners, as the library's change events are.</summary>
    public class SplineEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) { listeners.Add(call); }
        public void RemoveListener(Action call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (Action call in listeners.ToArray()) call(); }
    }

    const int SamplesPerSegment = 32;

    public List<SplineNode> nodes = new List<SplineNode>();
    public SplineEvent NodeCountChanged = new SplineEvent();
    public SplineEvent CurveChanged = new SplineEvent();

    // Cumulative distances at the samples of each segment, rebuilt when the nodes change.
    float[] distances = new float[0];
    Vector3[] measured = new Vector3[0];

    public float Length
    {
        get
        {
            Measure();
            return distances.Length == 0 ? 0f : distances[distances.Length - 1];
        }
    }

    public void AddNode(SplineNode node)
    {
        node.owner = this;
        nodes.Add(node);
        NodeCountChanged.Invoke();
    }

    /// <summary>Removes every node.</summary>
    public void Reset()
    {
        foreach (SplineNode node in nodes) node.owner = null;
        nodes.Clear();
        NodeCountChanged.Invoke();
    }

    /// <summary>The point at t in node units: 0 is the first node, nodes.Count - 1 the last.</summary>
    public Vector3 GetLocationAlongSpline(float t)
    {
        if (nodes.Count == 0) return Vector3.zero;
        if (nodes.Count == 1) return nodes[0].position;
        int i = Segment(t, out float u);
        return Bezier(nodes[i], nodes[i + 1], u);
    }

    public Vector3 GetTangentAlongSpline(float t)
    {
        if (nodes.Count < 2) return Vector3.zero;
        int i = Segment(t, out float u);
        return BezierTangent(nodes[i], nodes[i + 1], u);
    }

    /// <summary>The point at the given distance from the first node, measured along the curve.</summary>
    public Vector3 GetLocationAlongSplineAtDistance(float d)
    {
        return GetLocationAlongSpline(TimeAtDistance(d));
    }

    /// <summary>The t in node units at the given distance along the curve.</summary>
    internal float TimeAtDistance(float d)
    {
        Measure();
        if (distances.Length == 0) return 0f;
        d = Mathf.Clamp(d, 0f, distances[distances.Length - 1]);
        int hi = Array.BinarySearch(distances, d);
        if (hi >= 0) return (float)hi / SamplesPerSegment;
        hi = ~hi;
        int lo = hi - 1;
        float span = distances[hi] - distances[lo];
        float f = span <= 0f ? 0f : (d - distances[lo]) / span;
        return (lo + f) / SamplesPerSegment;
    }

    int Segment(float t, out float u)
    {
        t = Mathf.Clamp(t, 0f, nodes.Count - 1);
        int i = Mathf.Min((int)t, nodes.Count - 2);
        u = t - i;
        return i;
    }

    void Measure()
    {
        if (Unchanged()) return;
        measured = new Vector3[nodes.Count * 2];
        for (int i = 0; i < nodes.Count; i++)
        {
            measured[2 * i] = nodes[i].position;
            measured[2 * i + 1] = nodes[i].direction;
        }
        int segments = Mathf.Max(0, nodes.Count - 1);
        distances = new float[segments == 0 ? 0 : segments * SamplesPerSegment + 1];
        if (segments == 0) return;
        Vector3 prev = nodes[0].position;
        for (int s = 1; s < distances.Length; s++)
        {
            Vector3 next = GetLocationAlongSpline((float)s / SamplesPerSegment);
            distances[s] = distances[s - 1] + Vector3.Distance(prev, next);
            prev = next;
        }
    }

    bool Unchanged()
    {
        if (measured.Length != nodes.Count * 2) return false;
        for (int i = 0; i < nodes.Count; i++)
            if (measured[2 * i] != nodes[i].position || measured[2 * i + 1] != nodes[i].direction) return false;
        return true;
    }

    static Vector3 Bezier(SplineNode a, SplineNode b, float u)
    {
        Vector3 p0 = a.position, p1 = a.direction, p2 = 2f * b.position - b.direction, p3 = b.position;
        float v = 1f - u;
        return v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
    }

    static Vector3 BezierTangent(SplineNode a, SplineNode b, float u)
    {
        Vector3 p0 = a.position, p1 = a.direction, p2 = 2f * b.position - b.direction, p3 = b.position;
        float v = 1f - u;
        return 3f * v * v * (p1 - p0) + 6f * v * u * (p2 - p1) + 3f * u * u * (p3 - p2);
    }
}
