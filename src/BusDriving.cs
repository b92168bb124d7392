/*
 * Turns a draggable steering wheel into sideways drift of the bus between the leftSide, center and
 * rightSide anchors. OnTouchDown records the finger's angle around the wheel's screen position.
 * OnDrag rotates the wheel and its shadow by the angle swept since then, and each 10-degree swing
 * calls BusTurns in that direction while the engine is started. BusTurns sets a drift flag, the
 * lerp start and its distance; Update advances driftProgress each frame and moves the bus x toward
 * that side, or back to center once isStraight is set. Releasing calls StraightenSteering, which
 * tweens the wheel back and re-bases the return to center.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusDriving : MultiTouchDragableObject 
{
    [Header("Big Steering Wheel Elements")]
    public GameObject bus;
    public GameObject steeringWheel;
    public GameObject steeringShadowWheel;
    /// <summary>
    /// Wheel rotation at the moment of grabbing, so each drag rotation is applied on top of where
    /// the wheel was, not its rest pose.
    /// </summary>
    private Quaternion originalRotation;
    private Quaternion originalShadowRotation;

    [Space(10)]
    public FPSBusEngine busEngineRef;
    public Mover moverRef;
    public Transform leftSide;
    public Transform rightSide;
    public Transform center;
    public SplineWalker splineWalker;

    public bool isAbleToTurn = true;
    public bool isStraight = true;
    public bool isTurningLeft = false;
    public bool isTurningRight = false;

    public bool isLeftDrifting = false;
    public bool isRightDrifting = false;

    public bool doneStraightening = false;

    /// <summary>
    /// Lerp factor from 0 to 1 shared by the left, right and center phases; each phase resets it
    /// when it starts.
    /// </summary>
    public float driftProgress = 0f;
    float baseAngle = 45f;

    /// <summary>
    /// Bus local position where the current lerp starts.
    /// </summary>
    Vector3 busPosition;
    Vector3 steeringStartRotation = new Vector3();

    Vector3 steeringShadowStartRotation = new Vector3();

    /// <summary>
    /// Wheel z angle at the last counted swing; reset to 0 on each touch down so the first
    /// 10-degree swing either way counts.
    /// </summary>
    float oldEulers;

    /// <summary>
    /// Length of the current lerp; progress rises by 15 * deltaTime / distance, so a distance of 3
    /// completes in 0.2 seconds. At 0 the step is infinite and the clamping Mathf.Lerp lands on the
    /// target at once.
    /// </summary>
    float driftDistance;

    float startAngle;


    private void Start()
    {
        // The rest pose is stored both as a quaternion and as Euler angles; StraightenSteering
        // tweens back to the Euler form.
        originalRotation = steeringWheel.transform.localRotation;
        originalShadowRotation = steeringShadowWheel.transform.localRotation;
        steeringStartRotation = steeringWheel.transform.localEulerAngles;
        steeringShadowStartRotation = steeringShadowWheel.transform.localEulerAngles;
    }

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        Debug.Log("clicked");

        if (steeringWheel.GetComponent<iTween>())
        {
            // Removes a return tween still running, so it does not rotate the wheel while the
            // finger drags it.
            Destroy(steeringWheel.GetComponent<iTween>());
        }

        originalRotation = steeringWheel.transform.localRotation;
        originalShadowRotation = steeringShadowWheel.transform.localRotation;

        // The wheel centre in screen pixels; touch angles are measured around it.
        Vector3 cntr = Camera.main.WorldToScreenPoint(steeringWheel.transform.position);
        Vector3 dir = new Vector3();

        // The editor reads the mouse, devices read the touch.
        if (Application.isEditor)
        {
            dir = Input.mousePosition - cntr;
        }
        else
        {
            dir = GetTouchPosition() - cntr;
        }


        // Atan2 gives degrees in -180..180; a touch straight above the wheel gives 90.
        startAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        oldEulers = 0f;
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        StraightenSteering();
    }

    protected override void OnDrag()
    {
        Vector3 cntr = Camera.main.WorldToScreenPoint(steeringWheel.transform.position);
        Vector3 dir = new Vector3();

        if (Application.isEditor)
        {
            dir = Input.mousePosition - cntr;
        }
        else
        {
            dir = GetTouchPosition() - cntr;
        }
      

        if (Vector3.Distance(cntr, dir) > 0)
        {
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Rotation about z by the swept angle: a start of 90 and a current 60 give -30, whose
            // Euler z reads 330.
            Quaternion rot = Quaternion.AngleAxis(angle - startAngle, Vector3.forward);

            rot.y = 0;

            rot.eulerAngles = new Vector3(0, 0, rot.eulerAngles.z);
            
            steeringWheel.transform.localRotation = originalRotation * rot;
            steeringShadowWheel.transform.localRotation = originalShadowRotation * rot;

            // Swings under 10 degrees from oldEulers only rotate the wheel visually; oldEulers is
            // not updated, so small moves add up until one reaches 10.
            if (Mathf.Abs(rot.eulerAngles.z - oldEulers) < 10f)
            {
                return;
            }

            // DeltaAngle(current, old) is old minus current, wrapped to -180..180; old 0 and
            // current 20 give -20, a left turn.
            if(Mathf.DeltaAngle(rot.eulerAngles.z, oldEulers) < 0f)
            {
                isTurningLeft = true;
                isTurningRight = false;
                if (busEngineRef.IsStarted)
                {
                    BusTurns(isTurningLeft);
                }
            }
            else if(Mathf.DeltaAngle(rot.eulerAngles.z, oldEulers) > 0f)
            {
                isTurningRight = true;
                isTurningLeft = false;
                if (busEngineRef.IsStarted)
                {
                    // isTurningLeft is false here, so this asks for a right drift.
                    BusTurns(isTurningLeft);
                }
            }
            else
            {
                OnTouchUp();
            }

            oldEulers = rot.eulerAngles.z;
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();

        if (isLeftDrifting)
        {
            // The bus slides sideways only on straight tiles; on any other tile except an
            // intersection the drift stops and the bus heads back to centre. Before the first tile
            // is met, as on an intersection, the drift waits.
            if(bus.GetComponentInParent<FPSBusController>().currentTile != null && 
               bus.GetComponentInParent<FPSBusController>().currentTile.isStraightRoad)
            {
                // Cleared so that the center-return branch runs again once this drift ends.
                doneStraightening = false;
                driftProgress += Time.deltaTime * 15 / driftDistance;
                bus.transform.localPosition = new Vector3
                    (Mathf.Lerp(busPosition.x, leftSide.localPosition.x, driftProgress),
                    bus.transform.localPosition.y,
                    bus.transform.localPosition.z);
            }
            else if (bus.GetComponentInParent<FPSBusController>().currentTile != null &&
                     !bus.GetComponentInParent<FPSBusController>().currentTile.isIntersection)
            {
                // Only driftProgress is reset here; busPosition and driftDistance still hold the
                // drift's values when the center return starts.
                driftProgress = 0f;
                isLeftDrifting = false;
                isStraight = true;
            }            
        }

        // Mirrors the left drift, moving toward rightSide.
        if (isRightDrifting)
        {
            if (bus.GetComponentInParent<FPSBusController>().currentTile != null && 
                bus.GetComponentInParent<FPSBusController>().currentTile.isStraightRoad)
            {
                doneStraightening = false;
                driftProgress += Time.deltaTime * 15 / driftDistance;
                bus.transform.localPosition = new Vector3
                    (Mathf.Lerp(busPosition.x, rightSide.localPosition.x, driftProgress),
                    bus.transform.localPosition.y,
                    bus.transform.localPosition.z);
            }
            else if (bus.GetComponentInParent<FPSBusController>().currentTile != null &&
                     !bus.GetComponentInParent<FPSBusController>().currentTile.isIntersection)
            {
                driftProgress = 0f;
                isRightDrifting = false;
                isStraight = true;
            }
        }

        // StraightenSteering runs each frame here and re-bases busPosition and driftDistance on
        // the current position. Each frame therefore moves the bus about 15 * deltaTime toward
        // center. Once it is within that step, progress reaches 1 and the next frame sets
        // doneStraightening.
        if (isStraight && !doneStraightening)
        {
            if(driftProgress < 1f)
            {
                StraightenSteering();
                driftProgress += Time.deltaTime * 15 / driftDistance;
                bus.transform.localPosition = new Vector3
                    (Mathf.Lerp(busPosition.x, center.localPosition.x, driftProgress),
                    bus.transform.localPosition.y,
                    bus.transform.localPosition.z);
            }
            else
            {
                doneStraightening = true;
            }
        }
    }

    /// <summary>
    /// Tweens the wheel and shadow back to rest in 0.2 seconds, clears every turn and drift flag,
    /// and starts a fresh center lerp from the bus's current position.
    /// </summary>
    public void StraightenSteering()
    {
        if (bus.GetComponent<iTween>())
        {
            Destroy(bus.GetComponent<iTween>());
        }

        iTween.RotateTo(steeringWheel,
            iTween.Hash(
                "rotation", steeringStartRotation,
                "time", 0.2f,
                "isLocal", true));

        iTween.RotateTo(steeringShadowWheel,
            iTween.Hash(
                "rotation", steeringShadowStartRotation,
                "time", 0.2f,
                "isLocal", true));

        isStraight = true;
        isTurningLeft = false;
        isTurningRight = false;

        isLeftDrifting = false;
        isRightDrifting = false;

        driftProgress = 0f;
        busPosition = bus.transform.localPosition;

        // Zero when the bus is already centred.
        driftDistance = (center.localPosition - busPosition).magnitude;
    }

    /// <summary>
    /// A new drift starts only when the bus is not already drifting that way, so repeated swings in
    /// one direction do not restart the lerp; switching direction cancels the other drift.
    /// </summary>
    public void BusTurns(bool left)
    {
        isStraight = false;

        if (left && !isLeftDrifting)
        {
            isRightDrifting = false;
            driftProgress = 0f;
            busPosition = bus.transform.localPosition;
            driftDistance = (leftSide.localPosition - busPosition).magnitude;
            isLeftDrifting = true;
            // 0..99, so the turn sound plays on about one turn in ten.
            int randomNum = Random.Range(0, 100);
            if(randomNum < 10)
            {
                SoundManager.Instance.PlaySound("WheelsOnTheBusFPSAudio/BUS_tourne");
            }            
        }
        else if (!left && !isRightDrifting)
        {
            isLeftDrifting = false;
            driftProgress = 0f;
            busPosition = bus.transform.localPosition;
            driftDistance = (rightSide.localPosition - busPosition).magnitude;
            isRightDrifting = true;
            int randomNum = Random.Range(0, 100);
            if (randomNum < 10)
            {
                SoundManager.Instance.PlaySound("WheelsOnTheBusFPSAudio/BUS_tourne");
            }
        }
        
    }
}
