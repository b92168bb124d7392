/*
 * Switches the shared bus object's parts by active scene name: the first-person scene enables the
 * bus controller, engine, colliders, wipers, audio, spline walker and camera. Every scene except
 * "WheelsOnTheBus" disables both steering wheels.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FPSBusSettings : MonoBehaviour
{
    public BusSteeringWheel wheel;
    public BusSteeringWheel wheelShadow;
    public FPSBusController fpsBusRef;
    public FPSBusEngine engineRef;
    public BoxCollider boxColliderRef;
    public BoxCollider windshieldColliderRef;
    public FPSBusWipers busWipersRef;
    public AudioSource audioSourceRef;
    public SplineWalker splineWalkerRef;
    public GameObject cameraRef;

    // Start is called before the first frame update
    void Start()
    {
        Scene currentScene = SceneManager.GetActiveScene();
        if (currentScene.name == "WheelsOnTheBusFPS")
        {
            ActivateFPSRequiredComponents();
        }
        // Both checks can apply, so the first-person scene also gets its steering wheels disabled.
        if (currentScene.name != "WheelsOnTheBus")
        {
            DeactivateNurseryRhymeStuff();
        }
    }

    private void DeactivateNurseryRhymeStuff()
    {
        wheel.enabled = false;
        wheelShadow.enabled = false;
    }

    private void ActivateFPSRequiredComponents()
    {
        fpsBusRef.enabled = true;
        engineRef.enabled = true;
        windshieldColliderRef.enabled = true;
        busWipersRef.enabled = true;
        boxColliderRef.enabled = true;
        audioSourceRef.enabled = true;
        splineWalkerRef.enabled = true;
        cameraRef.SetActive(true);
    }
}
