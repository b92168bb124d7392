// Stand-in for the spline-mesh library's extrusion: builds a mesh of the shape's vertices swept
// along a Spline (the shape's x across the curve, its y up from it), and hands it to the
// object's mesh filter. It rebuilds by itself when the spline tells it of a change.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SplineExtrude : MonoBehaviour
{
    /// <summary>A point of the extruded shape, its normal, and its texture u coordinate.</summary>
    [Serializable]
    public class Vertex
    {
        public Vector2 point;
        public Vector2 normal;
        public float uCoord;

        Vertex() { }

        public Vertex(Vector2 point, Vector2 normal, float uCoord)
        {
            this.point = point;
            this.normal = normal;
            this.uCoord = uCoord;
        }
    }

    const float SampleSpacing = 0.1f;

    public Spline spline;
    public List<Vertex> ShapeVertices = new List<Vertex>();
    public float TextureScale = 1f;
    /// <summary>The last mesh built.</summary>
    public Mesh mesh;
    public MeshFilter mf;

    bool toUpdate;
    Spline listened;

    void OnEnable()
    {
        Spline s = TheSpline();
        if (s == null) return;
        listened = s;
        s.NodeCountChanged.AddListener(MarkChanged);
        s.CurveChanged.AddListener(MarkChanged);
        toUpdate = true;
    }

    void OnDisable()
    {
        if (listened == null) return;
        listened.NodeCountChanged.RemoveListener(MarkChanged);
        listened.CurveChanged.RemoveListener(MarkChanged);
        listened = null;
    }

    void MarkChanged() { toUpdate = true; }

    void Update()
    {
        if (!toUpdate) return;
        toUpdate = false;
        GenerateMesh();
    }

    Spline TheSpline()
    {
        if (spline == null) spline = GetComponent<Spline>() ?? GetComponentInParent<Spline>();
        return spline;
    }

    public void GenerateMesh()
    {
        Spline s = TheSpline();
        var built = new Mesh();
        if (s != null && s.nodes.Count >= 2 && ShapeVertices.Count > 0)
        {
            float length = s.Length;
            int rings = Mathf.Max(2, Mathf.CeilToInt(length / SampleSpacing) + 1);
            int count = ShapeVertices.Count;
            var vertices = new Vector3[rings * count];
            var normals = new Vector3[rings * count];
            var uv = new Vector2[rings * count];
            for (int r = 0; r < rings; r++)
            {
                float d = length * r / (rings - 1);
                float t = s.TimeAtDistance(d);
                Vector3 at = s.GetLocationAlongSpline(t);
                Vector3 tangent = s.GetTangentAlongSpline(t);
                Quaternion q = tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent,
                    Mathf.Abs(Vector3.Dot(tangent.normalized, Vector3.up)) > 0.999f ? Vector3.back : Vector3.up);
                for (int k = 0; k < count; k++)
                {
                    Vertex v = ShapeVertices[k];
                    vertices[r * count + k] = at + q * new Vector3(v.point.x, v.point.y, 0f);
                    normals[r * count + k] = q * new Vector3(v.normal.x, v.normal.y, 0f);
                    uv[r * count + k] = new Vector2(v.uCoord, TextureScale == 0f ? d : d / TextureScale);
                }
            }
            var triangles = new List<int>();
            for (int r = 0; r < rings - 1; r++)
                for (int k = 0; k < count - 1; k++)
                {
                    int a = r * count + k, b = a + 1, c = a + count, e = c + 1;
                    triangles.AddRange(new[] { a, c, b, b, c, e });
                }
            built.vertices = vertices;
            built.normals = normals;
            built.uv = uv;
            built.triangles = triangles.ToArray();
            built.RecalculateBounds();
        }
        mesh = built;
        MeshFilter filter = mf != null ? mf : GetComponent<MeshFilter>();
        if (filter != null) filter.sharedMesh = built;
    }
}
