using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour {

    public float delay;

    // Use this for initialization
    void Start () {
        // Delay is in seconds and counted from Start; zero destroys the object at the end of the
        // frame.
        Destroy(gameObject, delay);
	}
}
