/*
 * In Awake, this disables or destroys the object when running on Android with disableIfAndroid
 * set, or on iPhone with disableIfiOS set. destroyInsteadOfDisable chooses Destroy over
 * SetActive(false), and only the first matching check applies.
 */
using UnityEngine;

public class DisableForPlatform : MonoBehaviour {

    public bool disableIfAndroid;
    public bool disableIfiOS;
    public bool disableIfOldiOS;
    public bool destroyInsteadOfDisable;

    void Awake()
    {
        if ((Application.platform == RuntimePlatform.Android) && disableIfAndroid)
            Disable();
        else if ((Application.platform == RuntimePlatform.IPhonePlayer) && disableIfiOS)
            Disable();
        else if ((Application.platform == RuntimePlatform.IPhonePlayer) && disableIfOldiOS)
        {
            bool decentiOSDevice = false;

            if (!decentiOSDevice)
                Disable();
        }
    }

    void Disable()
    {
        if (destroyInsteadOfDisable)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }
}
