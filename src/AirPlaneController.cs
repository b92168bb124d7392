using UnityEngine;

// This class shows the airplane and makes it fly to the target when something enters the trigger
public class AirPlaneController : MonoBehaviour
{
    public GameObject airPlaneGO;
    public Transform target;

    void Start()
    {
        airPlaneGO.SetActive(false);
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        airPlaneGO.SetActive(true);
        // Resets the start point relative to the parent each time the trigger fires.
        airPlaneGO.transform.localPosition = new Vector3(-25, -10, 0);
        iTween.MoveTo(airPlaneGO, iTween.Hash("position", target.position, "time", 10f, "easetype", iTween.EaseType.linear, "oncomplete", "EndAirPlane", "oncompletetarget", gameObject));
        // Plays once, because nothing in this class re-enables the collider.
        gameObject.GetComponent<Collider2D>().enabled = false;
    }

    /// <summary>
    /// iTween calls this by name through "oncomplete", so the method name must match that string.
    /// </summary>
    private void EndAirPlane()
    {
        airPlaneGO.SetActive(false);
    }
}
