using UnityEngine;
// This class makes the cloud animation from the last scene of Wheels on the Bus.
public class CloudPunchScale : MonoBehaviour {

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the bus triggers the punch. Any other collider is ignored.
        if (collision.GetComponent<DragableCalterelBus>())
        {
            iTween.PunchScale(gameObject, new Vector3(0.75f, 0.75f, 0.75f), 1f);
        }
    }
}
