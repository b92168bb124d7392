/*
 * Tracks one press on this object, from the moment the input manager calls NewTouch until the
 * pointer lifts. NewTouch seeds the pointer position and runs OnDown and OnTouchDown. While the
 * object is pressed and unlocked, each Update polls the mouse or the stored finger and runs
 * OnPress and OnTouchPressed every frame the pointer stays down. Release runs OnTouchUp, then
 * OnUp. Subclasses override the OnTouch methods and read ScreenPosition or WorldPosition, both
 * derived from the last polled position.
 */
using UnityEngine;


public class MultiTouchObject : MonoBehaviour {


	public delegate void StatusUpdateOnDown(MultiTouchObject pObject);
    public delegate void StatusUpdateOnPress(MultiTouchObject pObject);
    public delegate void StatusUpdateOnUp(MultiTouchObject pObject);

    public event StatusUpdateOnDown OnDown;
    public event StatusUpdateOnPress OnPress;
    public event StatusUpdateOnUp OnUp;

    public Camera forceCamera = null;

    /// <summary>
    /// -1 means the mouse; any other value is a touch fingerId, looked up in Input.touches each
    /// frame.
    /// </summary>
    private int currentFingerId;
    private bool pressed = false;

	private bool isLock=false;

	protected Vector3 lastTouchPosition;

	protected Plane groundPlane;


	/// <summary>
	/// Each AddObserver method assigns rather than adds, so it replaces any earlier subscriber.
	/// </summary>
	public void AddObserverDownComplete(StatusUpdateOnDown methode)
	{
        OnDown = new StatusUpdateOnDown(methode);
    }

    public void AddObserverPress(StatusUpdateOnPress methode)
    {
        OnPress = new StatusUpdateOnPress(methode);
    }

    public void AddObserverUpComplete(StatusUpdateOnUp methode)
	{
        OnUp = new StatusUpdateOnUp(methode);
    }

    //unlock an object to let him be clickable
    public bool IsLock {
        get
        {
			return isLock;
        }
        set
        {
			// Locking cancels any touch still held, so a press made before locking ends there.
			if (value == true)
			{
				CancelTouch();
			}
			isLock = value;
        }
    }

    virtual public void Update()
	{
        // Polling stops once the press ends or the object is locked.
        if (pressed  && !isLock)
        {
            UpdatePressed();
        }    
	}


	void UpdatePressed(bool pIsTouchDown=false)
	{
		if (currentFingerId == -1)//no touch input ,mouse input
        {
            pressed = Input.GetMouseButton(0);
            lastTouchPosition = Input.mousePosition;
            if (pressed == false)
			{
                TouchUp();
            }
            else
            {
                if (pIsTouchDown == false)
                {
                    TouchPressed();
                }
            }
        }
        else // touch input
        {
            bool fingerExist = false;
            Vector3 position = GetTouchPosition();
            // A zero position means the finger was not found, so it counts as lifted.
            fingerExist = (position != new Vector3());

            if (fingerExist)
				lastTouchPosition = position;

            if (!fingerExist)
            {
                TouchUp();
            }
            else
            {
                if (pIsTouchDown == false)
                {
                    TouchPressed();
                }
            }
        }
	}

    public void NewTouch(int pFingerId)
    {
        // A new touch is taken only if none is held or the object accepts several; the newest
        // finger then replaces the stored one.
        if (pressed == false || IsMultiToucheable == true)
        {
            if (IsLock == false)
            {
                currentFingerId = pFingerId;
                pressed = true;
                // This seeds lastTouchPosition without a pressed event. If the pointer is already
                // up, it runs TouchUp here, before OnDown.
                UpdatePressed(true);
                if (OnDown != null)
                    OnDown(this);

                OnTouchDown();
            }
        }
    }

	public void CancelTouch()
	{
		IsPressed=false;
	}

	void TouchPressed()
	{
        if (OnPress != null)
        {
			OnPress(this);
        }

        OnTouchPressed();
	}

	void TouchUp()
	{
		// OnTouchUp runs while IsPressed is still true, and OnUp runs after the flag is cleared.
		OnTouchUp();
		pressed = false;
        if (OnUp != null)
        {
            OnUp(this);
        }
	}

	virtual public void OnTouchDown()
	{

	}

	virtual public void OnTouchPressed()
	{

	}

	virtual public void OnTouchUp()
	{

	}

	public bool IsPressed
	{
		get{
			return pressed;
		}

		set{
			// Only a change from true to false has an effect, ending the press through TouchUp;
			// setting true does nothing.
			if (IsPressed==true && value==false)
			{
				TouchUp();
			}
		}
	}

	public int FingerId
    {
        get
        {
            return currentFingerId;
        }
    }

    public Vector3 GetTouchPosition()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.touches[i].fingerId == currentFingerId)
            {
                return Input.touches[i].position;
            }
        }
        return new Vector3();
    }

    public bool IsMultiToucheable
    {
        get;set;
    }

    protected Vector3 ScreenPosition {
        get {
            return lastTouchPosition;
        }
    }

    protected Vector3 WorldPosition {
        get {
            if (GetComponent<Collider2D>() != null)
            {
                // With a perspective camera, the result is where the pointer ray meets any 2D
                // collider, or zero when it meets none.
                if (Camera.main.orthographic == false)
                {
                    var mainCameraPos = Camera.main.transform.position;
                    Ray ray = Camera.main.ScreenPointToRay(ScreenPosition);
                    RaycastHit2D raycastResult = Physics2D.GetRayIntersection(ray);

                    if (raycastResult.collider != null)
                    {
                        return raycastResult.point;
                    }
                }
                else
                {
                    var worldPos = Camera.main.ScreenToWorldPoint(ScreenPosition);
                    return new Vector3(worldPos.x, worldPos.y, worldPos.z);
                }
            } else {
                var tmpScreenPosition = ScreenPosition;

                if (forceCamera == null) {
                    // Without a 2D collider, the screen point is placed at a depth equal to the
                    // height gap between the object and the camera. For example, a camera at y 10
                    // and an object at y 2 give a depth of 8.
                    tmpScreenPosition.z = Mathf.Abs(transform.position.y - Camera.main.transform.position.y);
                    return Camera.main.ScreenToWorldPoint (tmpScreenPosition);
                }
                else{ //use forceCamera
                    tmpScreenPosition.z = Mathf.Abs(transform.position.y - forceCamera.transform.position.y);
                    return forceCamera.ScreenToWorldPoint (tmpScreenPosition);
                }
            }

            return new Vector3();
        }
    }

    protected bool IsCursorStillOver()
    {
        Ray ray;

        if (forceCamera == null) {
            ray = Camera.main.ScreenPointToRay(ScreenPosition);
        } else {
            ray = forceCamera.ScreenPointToRay(ScreenPosition);
        }

        // Only 3D colliders within 20 units along the ray count.
        RaycastHit[] hits = Physics.RaycastAll(ray, 20);

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform == transform)
                return true;
        }

        return false;
    }
}
