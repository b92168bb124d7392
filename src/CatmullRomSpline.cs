/*
 * Samples the curve segment between the second and third of four points into newPoints, at Start
 * and again each time gizmos are drawn. GetT builds knot values from horizontal distances raised
 * to alpha. The loop evaluates each sample through three levels of linear blends between the
 * points, weighted by those knots.
 */
using System.Collections.Generic;
using UnityEngine;


public class CatmullRomSpline : MonoBehaviour
{
    public GameObject busWaypointPrefab;
    public Transform[] points;
    public List<Vector3> newPoints = new List<Vector3>();
    /// <summary>
    /// The step is (t2 - t1) / 50, so the loop yields about 50 samples, with t2 itself left out.
    /// </summary>
    float amountOfPoints = 50f;

    /// <summary>
    /// 0.5 gives centripetal spacing; 0 would give uniform and 1 chordal spacing.
    /// </summary>
    public float alpha = 0.5f;
    // Start is called before the first frame update
    void Start()
    {
        CatmulRom();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void CatmulRom()
    {
        newPoints.Clear();

        // Only the first four points are used, so the array needs at least four.
        Vector3 p0 = new Vector3(points[0].position.x, points[0].position.y, points[0].position.z);
        Vector3 p1 = new Vector3(points[1].position.x, points[1].position.y, points[1].position.z);
        Vector3 p2 = new Vector3(points[2].position.x, points[2].position.y, points[2].position.z);
        Vector3 p3 = new Vector3(points[3].position.x, points[3].position.y, points[3].position.z);

        float t0 = 0f;
        float t1 = GetT(t0, p0, p1);
        float t2 = GetT(t1, p1, p2);
        float t3 = GetT(t2, p2, p3);

        for (float t = t1; t < t2; t += ((t2 - t1) / amountOfPoints))
        {
            Vector3 A1 = (t1 - t) / (t1 - t0) * p0 + (t - t0) / (t1 - t0) * p1;
            Vector3 A2 = (t2 - t) / (t2 - t1) * p1 + (t - t1) / (t2 - t1) * p2;
            Vector3 A3 = (t3 - t) / (t3 - t2) * p2 + (t - t2) / (t3 - t2) * p3;

            Vector3 B1 = (t2 - t) / (t2 - t0) * A1 + (t - t0) / (t2 - t0) * A2;
            Vector3 B2 = (t3 - t) / (t3 - t1) * A2 + (t - t1) / (t3 - t1) * A3;

            Vector3 C = (t2 - t) / (t2 - t1) * B1 + (t - t1) / (t2 - t1) * B2;

            newPoints.Add(C);
        }
    }

    

    float GetT(float t, Vector3 p0, Vector3 p1)
    {
        // Only x and z count, so height is ignored; two points with the same x and z get equal
        // knots and make a blend divide by zero.
        float a = Mathf.Pow((p1.x - p0.x), 2.0f) + Mathf.Pow((p1.z - p0.z), 2.0f);
        float b = Mathf.Pow(a, 0.5f);
        // A horizontal distance of 4 with alpha 0.5 adds 2 to the knot.
        float c = Mathf.Pow(b, alpha);

        return (c + t);
    }

    private void OnDrawGizmos()
    {
        CatmulRom();

        Gizmos.color = Color.red;
        foreach (Vector3 p in newPoints)
        {
            Vector3 v = new Vector3(p.x, p.y, p.z);
            Gizmos.DrawSphere(v, 2.5f);
        }
    }
}
