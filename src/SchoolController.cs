/*
 * Ends the drive to school. When a DragableCalterelBus enters this trigger, it locks the bus's
 * rotation and horizontal movement, stops its wheel motors and starts EndGame once. EndGame fades
 * the engine sound, parks the bus, then walks the kids out from last to first. Each kid is handed
 * to KidGoesToSchool to cross, and the arrival of kid 0 spawns the end screen with 2 coins. With
 * no kids, the end screen appears at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SchoolController : MonoBehaviour
{
	public GameObject uiEndGamePrefab;
	public Transform busDropPoint;
	public Transform pedXingPoint;
	public Transform schoolPoint;
	public Transform busPosition;

	DragableCalterelBus bus;
	bool isEndGameSpawned;
	bool isEndGameStarted;

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.GetComponent<DragableCalterelBus>())
		{
			bus = other.GetComponent<DragableCalterelBus>();

			other.GetComponent<Rigidbody2D>().freezeRotation = true;
			// The |= keeps the bus's existing constraints and adds the X lock.
			other.GetComponent<Rigidbody2D>().constraints |= RigidbodyConstraints2D.FreezePositionX;
			foreach (WheelJoint2D joint in other.GetComponents<WheelJoint2D>())
			{
				joint.useMotor = false;
				joint.motor = new JointMotor2D() 
				{
					motorSpeed = 0F,
					maxMotorTorque = 10000F
				};
			}

			if(!isEndGameStarted)
			{
				isEndGameStarted = true;
				StartCoroutine(EndGame());
			}
		}
	}

	IEnumerator EndGame()
	{

		// The volume drops by 0.1 every 0.75 s, so from 1 the fade takes about ten steps, roughly
		// 7.5 s.
		while (bus.busSound.volume > 0F)
		{
			bus.busSound.volume -= 0.1F;

			yield return Yielders.Get(0.75F);
		}

		bus.busSound.enabled = false;
		bus.enabled = false;

		if (!bus.CheckIfGrounded())
		{
			iTween.MoveTo(bus.gameObject, busPosition.position, 1F);
			yield return Yielders.Get(1F);
		}

		if (bus.busKids.Count > 0)
		{

			// The doors are opened through the first kid's CalterelBusDoor component.
			bus.busKids[0].GetComponent<CalterelBusDoor>().OpenDoors();


			// The counter is incremented before use. With three kids, index 2 gets sorting order
			// 35, index 1 gets 36 and index 0 gets 37.
			int sortingOrderInc = 1;
			for (var i = bus.busKids.Count - 1; i > -1; i--)
			{
				sortingOrderInc++;
				bus.busKids[i].transform.localScale = new Vector3(-0.5F, 0.5F, 1F);
				iTween.MoveTo(bus.busKids[i], iTween.Hash("position", bus.doorSlot.localPosition, "easetype", "linear", "time", 1.75F, "isLocal", true));
				bus.busKids[i].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
				// Waits just past the 1.75 s tween so the kid reaches the door slot before the
				// next step.
				yield return Yielders.Get(1.76F);


				bus.busKids[i].GetComponentInChildren<MeshRenderer>().sortingOrder = 33 + sortingOrderInc;
				bus.busKids[i].GetComponentInChildren<Animator>().SetTrigger("StopWalking");
				yield return Yielders.Get(0.15F);
				// Reparenting before the local-space tweens makes the kid's positions relative to
				// this object.
				bus.busKids[i].transform.SetParent(transform);
				iTween.MoveTo(bus.busKids[i], iTween.Hash("position", busDropPoint.localPosition, "easetype", "linear", "time", 0.3F, "isLocal", true));
				yield return Yielders.Get(0.31F);
				bus.busKids[i].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
				iTween.MoveTo(bus.busKids[i], iTween.Hash("position", pedXingPoint.localPosition, "easetype", "linear", "time", 2, "isLocal", true));
				
				// Not awaited, so the next kid starts leaving while this one crosses.
				StartCoroutine(KidGoesToSchool(bus.busKids[i], i));
			}
		}
		else
		{
			if(!isEndGameSpawned)
			{
				isEndGameSpawned = true;
				Camera.main.gameObject.SetActive(false);
				GameObject uiEnd = Instantiate(uiEndGamePrefab);
				uiEnd.GetComponentInChildren<UIEndGame>().sceneLoaderRef = bus.sceneLoadRef.GetComponent<SceneLoader>();
				uiEnd.SetActive(true);
			}

		}
	}

	IEnumerator KidGoesToSchool(GameObject currentKid, int kidIndex)
	{
		yield return Yielders.Get(2.01F);

		iTween.MoveTo(currentKid, iTween.Hash("position", schoolPoint.localPosition, "easetype", "linear", "time", 1.5F, "isLocal", true));
		iTween.ScaleTo(currentKid, new Vector3(-0.35F, 0.35F, 0.35F), 4F);

		yield return Yielders.Get(1.51F);

		currentKid.GetComponentInChildren<Animator>().SetTrigger("StopWalking");
		currentKid.SetActive(false);

		// Index 0 leaves last, so its arrival closes the scene.
		if(kidIndex == 0)
		{
			isEndGameSpawned = true;
			GameObject uiEnd = Instantiate(uiEndGamePrefab);
			uiEnd.GetComponentInChildren<UIEndGame>().sceneLoaderRef = bus.sceneLoadRef.GetComponent<SceneLoader>();
			uiEnd.GetComponentInChildren<UIEndGame>().coinsToGain = 2;
			uiEnd.SetActive(true);
		}
	}
}
