/*
 * Marks a node in a bus route. Each waypoint links to the next one, and an Intersection waypoint
 * also to a left and a right branch. In the editor, when showWaypoint is set, it draws a red cube
 * and lines to its links.
 */
using UnityEngine;

public class BusWaypoint : MonoBehaviour
{
    [System.Serializable]
    public enum WaypointType { Normal, Stop, Intersection, Curve };

    public bool showWaypoint = false;
    public WaypointType waypointType;

    public BusWaypoint nextWaypoint;

    public BusWaypoint intersectionRightPathWaypoint;

    public BusWaypoint intersectionLeftPathWaypoint;

    public BusStarter busStarterRef; 

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDrawGizmos()
    {
        if (showWaypoint)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawCube(transform.position, Vector3.one);

            if (nextWaypoint != null)
            {
                Gizmos.DrawLine(transform.position, nextWaypoint.gameObject.transform.position);
                // Drawing gizmos also turns the waypoint to face the next one, so in the editor
                // its forward axis follows the route.
                transform.LookAt(nextWaypoint.gameObject.transform);
            }
            
            if(waypointType == WaypointType.Intersection && intersectionLeftPathWaypoint != null && intersectionRightPathWaypoint != null)
            {
                Gizmos.DrawLine(transform.position, intersectionLeftPathWaypoint.gameObject.transform.position);
                Gizmos.DrawLine(transform.position, intersectionRightPathWaypoint.gameObject.transform.position);
            }

        }
    }

}
