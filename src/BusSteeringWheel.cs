/*
 * Rocks the steering wheel only in the WheelsOnTheBus scene. While it is enabled, AnimateWheel
 * fires every 4 s and eases the z angle to -5 and then to 5, taking 2 s each, so each swing ends
 * as the next begins.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BusSteeringWheel : MonoBehaviour
{
	void Awake()
    {
        if (SceneManager.GetActiveScene().name != "WheelsOnTheBus")
        {
            enabled = false;
        }
    }
   
    void OnEnable()
    {
        InvokeRepeating("AnimateWheel", 0f, 4f);
    }

    void OnDisable()
    {
        CancelInvoke("AnimateWheel");
        StopAllCoroutines();
        iTween.Stop(gameObject);
        // The wheel is zeroed after its tweens stop, so it starts straight on the next enable.
        gameObject.transform.localEulerAngles = Vector3.zero;
    }

    void AnimateWheel()
    {
        StartCoroutine(AnimatingWheel());
    }

    System.Collections.IEnumerator AnimatingWheel()
    {
        iTween.RotateTo(gameObject, iTween.Hash("rotation", new Vector3(0, 0, -5), "time", 2f, "easetype", iTween.EaseType.easeInOutQuad));
        yield return Yielders.Get(2f);

        iTween.RotateTo(gameObject, iTween.Hash("rotation", new Vector3(0, 0, 5), "time", 2f, "easetype", iTween.EaseType.easeInOutQuad));
        yield return Yielders.Get(2f);
    }
}
