using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles red light, stop-check and green light events on a trigger volume around a traffic light.
/// </summary>
public class TrafficLightTrigger : MonoBehaviour
{
	// Is the trigger checking if the bus is stopped at red light
	public bool isStopChecker;

	// Is the trigger checking if the bus is stopped at a green light
	public bool isGreenLightEvent;

	// Red light
	public GameObject redLight;

	// Green light
	public GameObject greenLight;

	// Bus Engine Ref
	FPSBusEngine engineRef;

	// Traffic light timers
	float lightTimer; 

	// Is animal moving
	bool isAnimalMoving;

	// Is the red light timer sarted
	bool isRedLightTimerStarted;

	// Has stopped at green light
	bool stoppedAtGreenLight;

	private void Start()
	{
		// Defining ligts states
		greenLight.SetActive(true);
		// Every light starts green and turns red only when something enters a trigger that is not
		// a green light event.
		redLight.SetActive(false);
	}

	private void OnTriggerEnter(Collider other)
	{
		// Setting the light to red
		if (!isGreenLightEvent)
		{
			greenLight.SetActive(false);
			redLight.SetActive(true);
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (isStopChecker && !isGreenLightEvent)
		{
			// Checking if the bus is stopped
			if (other.GetComponent<FPSBusController>())
			{
				// The bus counts as stopped at speed 0 or less; isAnimalMoving makes the animals
				// start only once.
				if (other.GetComponent<FPSBusController>().engineRef.splineWalker.speed <= 0 && !isAnimalMoving)
				{
					engineRef = other.GetComponent<FPSBusController>().engineRef;
					engineRef.isStalled = true;
					StartCoroutine("AnimalLauncher");
				}

				// Starting the red light timer if it's not the case
				if (!isRedLightTimerStarted)
				{
					isRedLightTimerStarted = true;
					StartCoroutine("RedLightTimer");
				}
			}
		}
		else if (isGreenLightEvent)
		{
			if (other.GetComponent<FPSBusController>())
			{
				if (other.GetComponent<FPSBusController>().engineRef.splineWalker.speed <= 0 && !stoppedAtGreenLight)
				{
					stoppedAtGreenLight = true;
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<FPSBusController>())
		{
			// Leaving a stop checker before the animals were started counts as running the red
			// light.
			if (!isAnimalMoving && isStopChecker)
			{
				GameObject busParent = other.GetComponent<FPSBusController>().busParent;
				iTween.ShakeScale(busParent, new Vector3(.01f, .01f, 0), .25f);
				other.GetComponent<FPSBusController>().isAnimalEvent = false;
				SoundManager.Instance.PlaySound("SFXAudio/failure");
				ProgressBarManager.Instance.InstantiateBadPin();
			}
			else if (isGreenLightEvent)
			{
				// On a green light event, stopping anywhere in the trigger fails; going straight
				// through earns a coin.
				if (stoppedAtGreenLight)
				{
					GameObject busParent = other.GetComponent<FPSBusController>().busParent;
					iTween.ShakeScale(busParent, new Vector3(.01f, .01f, 0), .25f);
					SoundManager.Instance.PlaySound("SFXAudio/failure");
					ProgressBarManager.Instance.InstantiateBadPin();
				}
				else
				{
					ProgressBarManager.Instance.InstantiateCoins();
				}
			}
		}
	}

	/// <summary>
	/// Animals Controller launcher.
	/// If any animals moving before script complete,
	/// stop the bus.
	/// </summary>

	private IEnumerator AnimalLauncher()
	{
		GetComponent<AnimalCrossing>().CallMoveAnimals();
		isAnimalMoving = true;
		// The bus stays stalled for 7 s while the animals cross.
		yield return Yielders.Get(7f);
		engineRef.isStalled = false;
	}

	/// <summary>
	/// The light timer.
	/// Once the bus stalled at the stop, start a timer.
	/// </summary>

	private IEnumerator RedLightTimer()
	{
		// The light turns green 8.5 s after the timer starts.
		yield return Yielders.Get(8.5f);
		redLight.SetActive(false);
		greenLight.SetActive(true);
	}
}
