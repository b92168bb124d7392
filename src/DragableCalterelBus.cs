/*
 * Lets the player drag the bus by touch and keeps it out of areas on the DragRestriction layer; it
 * only runs when the classroom save is in Calterel bus mode. Touching down sets InDrag, which
 * records how far the grab point is from the bus so the bus follows the finger without jumping.
 * Each FixedUpdate turns the touch position into destPos and moves the bus toward it, either by
 * Rigidbody2D velocity or by a Lerp. The same step frees rotation only while a wheel is above the
 * GenerateLandscape terrain. While dragging on the ground it records the wheel joint's vertical
 * reaction force, and on release a sound plays if that force has since dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragableCalterelBus : MultiTouchObject
{
    public bool hasRigidbody = false;
    bool inDrag;
	public float DRAG_SPEED = 10;
    public bool applyZoneRestriction = true;
    public Vector3 offsetWhileInDrag;

	public Vector3 destPos = Vector3.zero;

	public List<Transform> kidsBusSlots = new List<Transform>();
	public List<GameObject> busKids = new List<GameObject>();
    public Transform doorSlot;

    public AudioSource busSound;
    public GameObject tutoHand;
    public Transform tutoHandEndSwipe;
    Vector3 tutoHandStartSwipe;

    float tempSuspensionForce;

    private void Awake()
    {
        if (!ClassroomAvatarSave.Instance.isCalterelBus)
        {
            // A disabled behaviour gets no FixedUpdate, so the bus can't be dragged outside
            // Calterel bus mode.
            enabled = false;
            GetComponentInChildren<AudioSource>().enabled = false;
        }
        else
            GoogleAnalyticsSingleton.Instance.LogScreen("Calterel Bus");
        if (tutoHand != null)
        {
            // The hand only shows until the first touch sets hasAlreadyPlayedCalterelBus; it is
            // started by name so OnTouchDown can stop it by name.
            if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedCalterelBus)
            {
                tutoHand.SetActive(true);
                tutoHandStartSwipe = tutoHand.transform.position;
                StartCoroutine("TutoHandSwipeBus");
            }
        }
    }

    Vector3 posOnTouchDown;
    Vector3 posOnTouchUp;
    Vector3 startPos;
    Vector3 decalDrag;

    public override void OnTouchDown()
    {
        InDrag = true;
        if (tutoHand != null)
        {
            if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedCalterelBus)
            {
                StopCoroutine("TutoHandSwipeBus");
                tutoHand.SetActive(false);
                AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedCalterelBus = true;
                SaveUpdate();
            }
        }
    }
    public override void OnTouchUp()
	{
		InDrag = false;
        if (hasRigidbody)
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }

		if (CheckIfGrounded())
		{
			if (tempSuspensionForce - GetComponent<WheelJoint2D>().reactionForce.y > 0)
				SoundManager.Instance.PlaySound("SFXAudio/rabbit-jump");
		}
	}
    public bool InDrag
    {
        get
        {
            return inDrag;
        }

        set
        {
            inDrag = value;
            if (inDrag) 
            {
                posOnTouchDown = WorldPosition;
                posOnTouchUp = new Vector3();
                // Only x and y of the bus are used, so the grab point stays under the finger: a
                // bus at (2,1) touched at (3,1.5) gives (-1,-0.5), and later targets are the touch
                // position plus that offset.
                decalDrag = new Vector3(transform.position.x, transform.position.y) - WorldPosition;
            }
            else
                posOnTouchUp = WorldPosition;
        }
    }
    Vector3 lastValidPosition;
    
    protected virtual void FixedUpdate()
    {
        // The touch position plus the grab offset; offsetWhileInDrag is added only while a drag is
        // active.
        Vector3 pos = WorldPosition + decalDrag;
        if (inDrag)
        {
            pos += offsetWhileInDrag;
        }
        
        if (inDrag == true)
        {
            // If we are already inside, we teleport back
            if(applyZoneRestriction == true && IsInRestrictedZone(transform.position))
            {
                // lastValidPosition holds the position from the last frame that was outside a
                // restricted zone.
                transform.position = lastValidPosition;
            }
            else
            {
                lastValidPosition = transform.position;
                
                // A target of exactly zero leaves destPos at its previous value.
                if (pos != Vector3.zero)
                {
                    // Is there a zone restriction zone there?
                    if (applyZoneRestriction == false || IsInRestrictedZone(pos) == false)
                    {
                        destPos = pos;
                    }
                }

                if (hasRigidbody)
                {
                    // Velocity grows with distance to the target: 0.5 units away with DRAG_SPEED
                    // 10 gives 5 units per second.
                    GetComponent<Rigidbody2D>().velocity = (destPos - transform.position) * DRAG_SPEED;
                }
                else
                {
                    transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * DRAG_SPEED);
                }

                if (CheckIfGrounded())
                {
                    // Kept for OnTouchUp, which compares it with the force at release.
                    tempSuspensionForce = GetComponent<WheelJoint2D>().reactionForce.y;
                }

                OnDrag();
            }
        }
        // Rotation is only free while at least one wheel is above the terrain, so the bus keeps
        // its angle in the air.
        if (CheckIfGrounded())
        {
            GetComponent<Rigidbody2D>().freezeRotation = false;
        }
        else
        {
            GetComponent<Rigidbody2D>().freezeRotation = true;
        }
    }

	public virtual void OnDrag()
	{
		
	}
	JointMotor2D jointMotor;
	/// <summary>
	/// Turns on the motor of every WheelJoint2D on this object, using each joint's existing motor
	/// settings.
	/// </summary>
	public void MoveBus()
	{
		foreach(WheelJoint2D wheel in GetComponents<WheelJoint2D>())
		{
			wheel.useMotor = true;
		}
	}
	public void StopBus()
	{
		foreach(WheelJoint2D wheel in GetComponents<WheelJoint2D>())
		{
			wheel.useMotor = false;
			// Each joint's attached rigidbody is stopped as well, so the bus halts at once rather
			// than rolling on.
			wheel.attachedRigidbody.velocity = Vector2.zero;
		}
	}
    public GameObject rearWheel;
    public GameObject frontWheel;
    public GameObject sceneLoadRef;
    // Front and Rear Wheels
    public bool CheckIfGrounded()
    {
        bool front = false;
        bool rear = false;
        // Each wheel casts 1 unit straight down; a hit on any collider carrying GenerateLandscape
        // counts, and one grounded wheel is enough.
        RaycastHit2D[] hits = Physics2D.RaycastAll(rearWheel.transform.position, Vector2.down, 1);
        RaycastHit2D[] hitsFront = Physics2D.RaycastAll(frontWheel.transform.position, Vector2.down, 1);
        for (int i = 0; i < hits.Length; i++)
        {
            if(hits[i].collider.GetComponent<GenerateLandscape>())
            {
                rear = true;
            }
        }
        for (int j = 0; j < hitsFront.Length; j++)
        {
            if (hitsFront[j].collider.GetComponent<GenerateLandscape>())
            {
                front = true;
            }
        }
        
        if (front || rear)
        {
            return true;
        }
        return false;
    }

    private bool IsMovingTowardRestrictedZone(Vector2 pDirection)
    {
        // Bit mask for the single layer named DragRestriction.
        LayerMask restrictedLayer = 1 << LayerMask.NameToLayer("DragRestriction");
       
        RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, pDirection, 1, restrictedLayer);
        return (hits.Length > 0);
    }

    private bool IsInRestrictedZone(Vector2 pPosition)
    {
        LayerMask restrictedLayer = 1 << LayerMask.NameToLayer("DragRestriction");
        // The world point is projected to the screen and back into a main-camera ray, so a
        // restricted collider at any depth along that ray, within 100 units, counts as a hit.
        Ray r = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint((Vector3)pPosition));

        RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(r, 100, restrictedLayer);
        return (hits.Length > 0);
    }

    /// <summary>
    /// Loops forever in cycles of about 2.4 seconds: tap, wait 0.25 s, slide to the swipe end over
    /// 2 s, wait 2.15 s, then jump back to the start point recorded in Awake.
    /// </summary>
    IEnumerator TutoHandSwipeBus()
    {
        while (true)
        {
            tutoHand.GetComponent<Animator>().SetTrigger("Tap");
            yield return Yielders.Get(0.25f);
            iTween.MoveTo(tutoHand, tutoHandEndSwipe.position, 2f);
            yield return Yielders.Get(2.15f);
            tutoHand.transform.position = tutoHandStartSwipe;
        }
    }

    private void SaveUpdate()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}
