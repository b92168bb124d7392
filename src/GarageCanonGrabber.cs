using UnityEngine;

public class GarageCanonGrabber : MultiTouchDragableObject {

    public Customization customizationController;
    public PaintCanonController canonControllerRef;
    public Animator animator;

    Vector3 normedMousePos;

    bool isPainting;

    // Use this for initialization
    void Start () {
	}

    public override void OnTouchDown()
    {
        base.OnTouchDown();
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        // Normalized time -1 with speed 0 freezes the cannon pose instead of playing it.
        animator.Play("CannonColor", 0, -1);
        animator.speed = 0;
    }

    protected override void OnDrag()
    {
        // The pixel position divided by the screen size, so x runs from 0 at the left edge to 1 at
        // the right whatever the y position and the resolution.
        normedMousePos = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0f);
        if (normedMousePos.x < 0.35f)
        {
            Debug.Log(normedMousePos.x);
            animator.Play("CannonColor", 0, normedMousePos.x - 0.1f);
            // Between 0.29 and 0.35 the painting flag is re-armed, so dragging back toward the
            // left allows another spray.
            if (normedMousePos.x > 0.29f)
            {
                isPainting = false;
            }
        }
        else if (!isPainting)
        {
            canonControllerRef.CallPaintNoAnimCoroutine();
            isPainting = true;
        }
    }
}
