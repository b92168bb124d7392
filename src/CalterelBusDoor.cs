/*
 * Opens and closes the bus doors when a dragged bus enters or leaves this object's 2D trigger,
 * playing the door sounds and driving the bus's own Animator. On entry the bus GameObject is kept
 * as the door object and this component registers itself on the AvatarController on the same
 * object. For a kid who has not yet grabbed the Calterel kids, a tutorial hand taps once a second
 * until DeactivateTutoHand sets the flag, saves it and hides the hand. isInDoor stops a second bus
 * entry from reopening doors that are already open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class CalterelBusDoor : MonoBehaviour
{
    public bool isInDoor;
    public AudioClip doorOpen;
    public AudioClip doorClose;
    public GameObject tutoHand;
    /// <summary>
    /// The entering bus's GameObject, whose Animator plays the door animations; null until a bus
    /// first enters the trigger, so OpenDoors relies on OnTriggerEnter2D having run first.
    /// </summary>
    GameObject doors;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void CloseDoors()
    {
        // Before any bus has entered, closing does nothing and isInDoor is left unchanged.
        if (doors != null)
        {
            isInDoor = false;
            doors.GetComponent<Animator>().SetBool("CloseDoors", true);
            SoundManager.Instance.PlaySound(doorClose);
        }
    }
    public void OpenDoors()
        {
        if (!AccountManager.Instance.CurrentKid.state.hasAlreadyGrabbedCalterelKids)
        {
            tutoHand.SetActive(true);
            // Started by name so that StopCoroutine("TutoHandClick") in DeactivateTutoHand can
            // stop it.
            StartCoroutine("TutoHandClick");
        }

        // The CloseDoors bool left true by CloseDoors is cleared before the OpenDoors trigger
        // fires.
        doors.GetComponent<Animator>().SetBool("CloseDoors", false);
        SoundManager.Instance.PlaySound(doorOpen);
        doors.GetComponent<Animator>().SetTrigger("OpenDoors");
    }

    public void DeactivateTutoHand()
    {
        AccountManager.Instance.CurrentKid.state.hasAlreadyGrabbedCalterelKids = true;
        SaveUpdate();
        StopCoroutine("TutoHandClick");
        tutoHand.SetActive(false);
    }


    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<DragableCalterelBus>() && !isInDoor)
        {
            isInDoor = true;
            GetComponent<AvatarController>().busDoors = this;
            doors = other.gameObject;
            OpenDoors();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<DragableCalterelBus>() && isInDoor)
        {
            CloseDoors();
        }
    }

    IEnumerator TutoHandClick()
    {

        while (true)
        {
            tutoHand.GetComponent<Animator>().SetTrigger("Tap");
            yield return Yielders.Get(1f);
        }
    }

    /// <summary>
    /// Marks the kid's state as changed, saves the user data, then starts a request chain of type
    /// ChainAndFetch.
    /// </summary>
    private void SaveUpdate()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}
