/*
 * When any collider enters the trigger, the rabbit walks for 1 s, after a 0.1 s delay, to just
 * above the target and then idles. The trigger is switched off and nothing here turns it back on.
 */
using UnityEngine;

public class RabbitHiding : MonoBehaviour
{
    public GameObject rabbitGO;
    public Animator rabbitAnimator;
    public Transform target;
    public Collider2D triggerCollider;

    void OnTriggerEnter2D(Collider2D other)
    {
        rabbitAnimator.SetTrigger("Walk");
        iTween.MoveTo(rabbitGO, iTween.Hash("position", target.position + Vector3.up * 0.1f, "time", 1.0f,"delay", 0.1f, "oncomplete", "EndMove", "oncompletetarget", this.gameObject, "easetype", iTween.EaseType.linear));
        triggerCollider.enabled = false;
    }

    private void EndMove()
    {
        rabbitAnimator.SetTrigger("Idle");
    }
}
