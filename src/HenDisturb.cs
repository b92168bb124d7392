/*
 * Makes a hen panic when the bus enters this trigger or when DisturbHen is called directly. Each
 * call flips the hen's facing and moves it in a straight line over 2 s to alternating offsets
 * right and left of this object. The trigger is disabled during the run and switched back on 2 s
 * after iTween reports completion.
 */
using UnityEngine;

public class HenDisturb : MonoBehaviour
{
    public GameObject henGO;
    public Animator henAnimator;
    public ParticleSystem particles;
    public Vector3 targetPosLeft = new Vector3(-3,-2.7f,0);
    public Vector3 targetPosRight = new Vector3(3,-2.7f,0);

    public Collider2D triggerCollider;
    
    Vector3 targetPos;
    bool faceright;
    
    public void DisturbHen()
    {
        particles.Play();
        
        henGO.transform.localScale = new Vector3(henGO.transform.localScale.x * -1, henGO.transform.localScale.y,henGO.transform.localScale.z);
        faceright = !faceright;
        // faceright starts false, so the first call targets the right-hand offset, e.g. (+3, -2.7)
        // from this object.
        targetPos = transform.position + (faceright ? targetPosRight : targetPosLeft);
        
        henAnimator.SetTrigger("Panic");
        
        SoundManager.Instance.PlaySound("SFXAudio/poule-panique", 0.15f);

        iTween.MoveTo(henGO, iTween.Hash("position", targetPos, "time", 2.0f, "oncomplete", "EndMove", "oncompletetarget", this.gameObject, "easetype", iTween.EaseType.linear));
		// Stops the bus from triggering again mid-run; Reactivate restores it after EndMove.
		triggerCollider.enabled = false;
	}

    void OnTriggerEnter2D(Collider2D other)
    {
    	if (other.GetComponent<DragableCalterelBus>())
    	{
    		DisturbHen();
	    }
    }

    private void EndMove()
    {
        henAnimator.SetTrigger("Idle");
	    Invoke("Reactivate", 2.0f);
    }

    private void Reactivate()
    {
    	triggerCollider.enabled = true;
    }

}
