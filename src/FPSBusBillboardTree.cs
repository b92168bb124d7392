using UnityEngine;

public class FPSBusBillboardTree : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Camera.main != null)
        {
            // Uses the camera rotation, not its position, so all trees face the same way as the
            // camera and stay parallel to the view.
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
        }
        
    }
}
