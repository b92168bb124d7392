/*
 * Remembers the hand's local position at Start so Revert can return it there, and triggers the
 * finger's Click animation.
 */
using UnityEngine;

public class TutorialHand : MonoBehaviour {

    public GameObject handSprite;
    public GameObject clickFinger;

    Vector3 startPosition;

    void Start()
    {
        startPosition = transform.localPosition;
    }

	public void DoClick()
    {
        clickFinger.GetComponent<Animator>().SetTrigger("Click");
    }

    public void Revert()
    {
        transform.localPosition = startPosition;
    }
}
