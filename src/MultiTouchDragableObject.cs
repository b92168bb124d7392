/*
 * Drags an object after the pointer. Touch down captures the offset from the pointer to the
 * object, and each LateUpdate while dragging eases the object toward the pointer plus that offset
 * and offsetWhileInDrag. The movement mode is the first set flag among isPosXRestricted,
 * isPosZLocked, isPosLocked and isCustomDragSpeed, with free movement otherwise. Each frame's
 * displacement is kept, up to the last 25, for GetAverageMovement, and OnDrag lets subclasses
 * react after each move.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiTouchDragableObject : MultiTouchObject {
    protected const float DRAG_SPEED = 50;

    public Vector3 posOnTouchDown;

    protected Vector3 startPos;

    protected Vector3 decalDrag;

    protected bool inDrag = false;

    protected Vector3 destPos = Vector3.zero;

    public Vector3 offsetWhileInDrag;

    private Vector3 posOnTouchUp;

    private Vector2 lastPosLastMovement;

    private List<Vector2> lstLastMovement = new List<Vector2>();

    public bool isPosXRestricted = false;
    public bool isPosZLocked = false;
    public bool isPosLocked = false;
    public bool isCustomDragSpeed = false;
    public int customDragSpeed = 0;

    public bool IsDragging {
        get {
            return inDrag;
        }
    }

    public void ResetDrag()
    {
        OnTouchUp();
        destPos = Vector3.zero;
    }

    override public void OnTouchDown()
    {
        startPos = transform.position;
        lastPosLastMovement = startPos;
        // Until the pointer gives a target the object stays where it is, and the movements of an
        // earlier drag are forgotten.
        destPos = startPos;
        lstLastMovement.Clear();
        InDrag = true;
    }

    override public void OnTouchUp()
    {
        InDrag = false;
    }

    public bool InDrag {
        get {
            return inDrag;
        }

        set {
            inDrag = value;
            if (inDrag == true)
            {
                posOnTouchDown = WorldPosition;
                // The offset keeps the grabbed point under the pointer: an object at (2,3,0) and a
                // pointer at (1,1,0) give (1,2,0), so the object does not jump onto the pointer.
                decalDrag = new Vector3(transform.position.x, transform.position.y, 0) - WorldPosition;
            }
        }
    }

    public virtual void LateUpdate()
    {
        if (inDrag == true)
        {
            var newDestPos = WorldPosition + decalDrag + offsetWhileInDrag;

            if (isPosXRestricted)
            {
                // A zero target is treated as having no pointer position and keeps the previous
                // target. Here, targets at smaller x than the object are also refused, so it moves
                // only toward larger x.
                if(newDestPos != new Vector3() && newDestPos.x >= transform.position.x)
                {
                    destPos = newDestPos;
                }

                // Lerp covers deltaTime × 50 of the remaining gap each frame. At 0.016 s per frame
                // that is 0.8, so 80% per frame; from 0.02 s on the factor reaches 1 and the
                // object snaps to the target.
                transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * DRAG_SPEED);
            }
            else if(isPosZLocked){
                if(newDestPos != new Vector3())
                {
                    destPos = newDestPos;
                }

                transform.position = Vector3.Lerp(transform.position, new Vector3(destPos.x, destPos.y, transform.position.z), Time.deltaTime * DRAG_SPEED);
            }
            else if (isPosLocked)
            {
                transform.position = transform.position;
            }
            else if (isCustomDragSpeed) {
                if (newDestPos != new Vector3())
                {
                    destPos = newDestPos;
                }

                transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * customDragSpeed);
            }
            else
            {
                if (newDestPos != Vector3.zero)
                {
                    destPos = newDestPos;
                }

                transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * DRAG_SPEED);
            }

            var movement = ((Vector2)transform.position - lastPosLastMovement);

            lstLastMovement.Add(movement);

            // Only the last 25 frame displacements are kept, and the oldest is dropped first.
            if (lstLastMovement.Count > 25)
            {
                lstLastMovement.RemoveAt(0);
            }

            lastPosLastMovement = transform.position;

            OnDrag();
        }
    }

    virtual protected void OnDrag() { }

    virtual protected void OnPressed() { }

    public Vector2 GetAverageMovement()
    {
        Vector2 averageMovement = Vector2.zero;

        for(int i = 0; i < lstLastMovement.Count; i++)
        {
            averageMovement += lstLastMovement [i];
        }

        // Returns the mean displacement per frame; for example, (2,0) and (4,0) give (3,0).
        return averageMovement / lstLastMovement.Count;
    }
}
