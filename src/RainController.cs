/*
 * Runs one rainy stretch between two trigger colliders on this object. Init resets it to dry, with
 * only the start collider active. When the bus touches it, StartRaining shows the rain objects and
 * fades the global shader alpha to 1 over rainFadeDuration. Only then is the end collider enabled.
 * Touching that one fades the alpha back to 0 and hides the rain. isRaining decides which of the
 * two coroutines a bus contact starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RainController : MonoBehaviour
{
    public Collider2D startCollider;
    public Collider2D endCollider;
    public GameObject GroundRainSplashesGO;
    public GameObject BusRainSplashesGO;
    public GameObject RainDropsGO;
    public float rainFadeDuration;

    private bool isRaining;

    public void Init()
    {
        GroundRainSplashesGO.SetActive(false);
        BusRainSplashesGO.SetActive(false);
        RainDropsGO.SetActive(false);
        startCollider.enabled = true;
        endCollider.enabled = false;
        isRaining = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isRaining && other.GetComponent<DragableCalterelBus>())
        {
            // Stops any fade still running before the fade-out begins.
            StopAllCoroutines();
            StartCoroutine(EndRaining());
        }
        else if (!isRaining && other.GetComponent<DragableCalterelBus>())
        {
            StartCoroutine(StartRaining());
        }
    }

    public IEnumerator StartRaining()
    {
        isRaining = true;
        startCollider.enabled = false;
        
        GroundRainSplashesGO.SetActive(true);
        BusRainSplashesGO.SetActive(true);
        RainDropsGO.SetActive(true);

        
        float value = 0;
        while (value < rainFadeDuration)
        {
            value += Time.deltaTime;

            // Alpha is elapsed time over duration: with a duration of 2, after 1 s it is 0.5.
            Shader.SetGlobalFloat("_RainGlobalAlpha", value/rainFadeDuration);
            
            yield return Yielders.EndOfFrame;
        }
        // Sets exactly 1 at the end, whatever the last frame's overshoot; a zero rainFadeDuration
        // skips the loop and jumps straight here.
        Shader.SetGlobalFloat("_RainGlobalAlpha", 1);
        // The end trigger becomes active only once the fade-in has finished.
        endCollider.enabled = true;
    }

    public IEnumerator EndRaining()
    {
        endCollider.enabled = false;

	    
        float value = rainFadeDuration;
        while (value > 0)
        {
            value -= Time.deltaTime;

            Shader.SetGlobalFloat("_RainGlobalAlpha", value/rainFadeDuration);
            yield return Yielders.EndOfFrame;
        }
        Shader.SetGlobalFloat("_RainGlobalAlpha", 0);
        
        GroundRainSplashesGO.SetActive(false);
        BusRainSplashesGO.SetActive(false);
        RainDropsGO.SetActive(false);
        isRaining = false;
    }
}
