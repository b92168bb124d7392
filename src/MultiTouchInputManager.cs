/*
 * Routes each frame's pointer input to MultiTouchObject components. On a touch or mouse press,
 * TouchDown raycasts under the pointer and picks the topmost unlocked, enabled object by renderer
 * sorting order. It then calls that object's NewTouch with the finger id (-1 for the mouse) and
 * records it in touchedObjects. With canTouchMove set, moving pointers can also pick up tagged
 * objects they slide onto. One trigger collider per finger follows the pointer so
 * MultiTouchDraggedCollider can press buttons it enters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MultiTouchInputManager :MonoBehaviour {
	private bool hasTouchscreen = false;
    private Dictionary<int, GameObject> draggedColliders = new Dictionary<int, GameObject>();

    /// <summary>
    /// Maps each finger id to the object it picked, one object per finger. Entries stay until all
    /// touches end or the mouse is released.
    /// </summary>
    public Dictionary<int, GameObject> touchedObjects = new Dictionary<int, GameObject>();
    public bool support2DColliders = false ;
    public bool support3DColliders = false;
    public bool canTouchMove = false;



    // Use this for initialization
    protected virtual void Start ()
    {
	    // Desktop and WebGL builds read the mouse; other devices read Input touches.
	    hasTouchscreen = (SystemInfo.deviceType != DeviceType.Desktop && Application.platform != RuntimePlatform.WebGLPlayer);

        //instanciate a collider element for each finger
        for (int i = -1; i < 10; i++)
        {
            // Ids -1 to 9 give 11 colliders: -1 for the mouse and 0 to 9 for fingers. Any other
            // finger id has no collider.
            GameObject obj= new GameObject();
            obj.name= "DraggedCollider" + i;
            BoxCollider2D colliderGO = obj.AddComponent<BoxCollider2D>();
            colliderGO.isTrigger = true;
            colliderGO.size = new Vector2(0.75f, 0.75f);
            MultiTouchDraggedCollider colliderScript = obj.AddComponent<MultiTouchDraggedCollider>();
            colliderScript.fingerId = i;

            // A Rigidbody2D lets this trigger report contacts with colliders that have no body of
            // their own. Zero gravity keeps it from falling while it follows the pointer.
            Rigidbody2D rb = obj.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0;
            

            draggedColliders.Add(i, obj);
            obj.transform.parent = transform;
            // Off until a finger takes it, so it triggers nothing where it was made.
            obj.SetActive(false);
        }
	}

    public GameObject  GetTouchedObject(int touchId)
    {
        if (touchedObjects.ContainsKey(touchId))
        {
                return touchedObjects[touchId];
          
        }
        else
        {
                    return null;
        }
    }
	
	// Update is called once per frame
	protected void Update ()
    {
	    if (hasTouchscreen)
        {
            UpdateTouchScreen();
        }
        else {
            UpdateMouse();
        }
    }

    /// <summary>
    /// Fetching a collider also activates it, so even a null check switches it on. Ids outside -1
    /// to 9 return null.
    /// </summary>
    GameObject GetCollider(int fingerId)
    {
        if (draggedColliders.ContainsKey(fingerId))
        {
            GameObject obj = draggedColliders[fingerId];
            obj.SetActive(true);
            return obj;
        }
        else
        {
            return null;
        }
    }
	void UpdateTouchScreen()
	{
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				var touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began)
				{
                    TouchDown(touch.position, touch.fingerId);
                
                    // The collider appears at touch start, under the finger, not where it was last left.
                    Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
                    pos.z = 0;
                    GetCollider(touch.fingerId).transform.position = pos;
                }
				if (touch.phase == TouchPhase.Moved)
				{
                    if (canTouchMove)
                    {
                        TouchMove(touch.position, touch.fingerId);
                    }

                    // The collider follows the finger even when canTouchMove is off.
                    Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
                    pos.z = 0;
					if (GetCollider(touch.fingerId) != null)
					{
						GetCollider(touch.fingerId).transform.position = pos;
					}
				}
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					if (GetCollider(touch.fingerId) != null)
					{
						GetCollider(touch.fingerId).SetActive(false);
					}
				}
			}
		}
		else{
			// With no finger down at all, every finger's entry is dropped; while any finger stays
			// down, earlier entries remain.
			touchedObjects.Clear();
		}
	}

	void UpdateMouse()
	{
		if (Input.GetMouseButtonDown(0))
		{

            // This switches the mouse collider on. It is positioned below in the same frame,
            // because GetMouseButton is also true on the press frame.
            GetCollider(-1);
            TouchDown(Input.mousePosition, -1);
		}
		if (Input.GetMouseButton(0))
		{
            if (canTouchMove)
            {
                TouchMove(Input.mousePosition, -1);
            }
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            GetCollider(-1).transform.position = pos;

        } 
		else if (Input.GetMouseButtonUp(0))
        {
		    // A release drops every entry, not only the mouse's, then hides the mouse collider.
		    touchedObjects.Clear();
		    GetCollider(-1).SetActive(false);
		}
	}

    void TouchMove(Vector2 pScreenPos, int pFingerId)
    {
        GameObject touchedObj = GetTouchedObject(pFingerId);

        //Case of a MovableObject
        CheckForDragTouches("TouchMoveObj", touchedObj, pFingerId, pScreenPos);
        //case of a  Pedagogic Object 
        CheckForDragTouches("Shape", touchedObj, pFingerId, pScreenPos);
    }

    /// <summary>
    /// Checks a moving pointer against one tag, and is skipped while the finger's object already
    /// has that tag. Otherwise a point test at the pointer's world position looks for a tagged
    /// collider. The MultiTouchObject on that collider or a parent gets the finger if it is
    /// unlocked and enabled and the finger has no object yet.
    /// </summary>
    void CheckForDragTouches(string tag, GameObject touchedObj, int pFingerId, Vector2 pScreenPos)
    {
        if (touchedObj ==null || !touchedObj.CompareTag(tag))
        {
            if (support2DColliders)
            {
                // A zero direction makes the raycast a point test at that world position.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pScreenPos), Vector2.zero);
                if (hit.transform != null && hit.transform.CompareTag(tag))
                {
                    var renderer = hit.collider.transform.GetComponent<Renderer>();

                    //if we do not get the renderer on that object, maybe the object has been created by code, not need to check its childs
                    if (renderer == null)
                    {
                        renderer = hit.collider.transform.GetComponentInChildren<Renderer>();
                    }
                    MultiTouchObject obj = hit.collider.transform.GetComponent<MultiTouchObject>();
                    

                    if (obj == null)
                    {
                        obj = hit.transform.GetComponentInParent<MultiTouchObject>();
                    }


                    if (obj != null && !obj.IsLock && obj.enabled)
                    {
                        // Only a finger with no object yet can take this one, so sliding onto a
                        // second tagged object keeps the first.
                        if (!touchedObjects.ContainsKey(pFingerId))
                        {
                            touchedObjects[pFingerId] = obj.gameObject;
                            obj.NewTouch(pFingerId);
                        }

                    }

                }
            }
        }
    }

    /// <summary>
    /// Chooses the object a new pointer takes. A 3D hit within 100 units becomes a candidate, along
    /// with its renderer's sorting order. The 2D hits along the same ray are then walked from the
    /// highest order down, and the candidate wins as soon as a hit has no renderer or a lower
    /// order. Otherwise the first unlocked, enabled MultiTouchObject among the 2D hits wins, and
    /// the candidate is used only if none does.
    /// </summary>
    void TouchDown(Vector2 pScreenPos, int pFingerId)
    {
        MultiTouchObject pickedUpObj = null;
        int pickedUpObjSortingOrder=-1;
        if (support3DColliders)
        {
            RaycastHit hit;
            Ray ray =Camera.main.ScreenPointToRay(pScreenPos);
            if (Physics.Raycast(ray,out hit, 100))
            {
                              
                {
                    pickedUpObj = hit.collider.gameObject.GetComponent<MultiTouchObject>();
                    // A locked or disabled object takes no touch, as in the 2D checks below.
                    if (pickedUpObj != null && (pickedUpObj.IsLock || !pickedUpObj.enabled))
                    {
                        pickedUpObj = null;
                    }
                    var renderer = hit.collider.transform.GetComponent<Renderer>();

                    //if we do not get the renderer on that object, maybe the object has been created by code, not need to check its childs
                    if (renderer == null)
                    {
                        renderer = hit.collider.transform.GetComponentInChildren<Renderer>();
                    }
                    // Without a Renderer on the object or its children the order stays at -1.
                    if (renderer != null)
                    {
                        pickedUpObjSortingOrder = renderer.sortingOrder;
                    }
                }
            }

            OtherTouchDown3D(pScreenPos,pFingerId);
        }
        if (support2DColliders)
        {
            Ray ray = Camera.main.ScreenPointToRay(pScreenPos);
            RaycastHit2D[] raycastArray = Physics2D.GetRayIntersectionAll(ray);



            //order array by maximum sorting order
            Array.Sort(raycastArray,
            delegate (RaycastHit2D hit1, RaycastHit2D hit2)
            {
                var hit1Renderer = hit1.collider.transform.GetComponent<Renderer>();
                var hit2Renderer = hit2.collider.transform.GetComponent<Renderer>();

                if (hit1Renderer == null)
                {
                    hit1Renderer = hit1.collider.transform.GetComponentInChildren<Renderer>();
                }
                if (hit2Renderer == null)
                {
                    hit2Renderer = hit2.collider.transform.GetComponentInChildren<Renderer>();
                }

                // Hits without a renderer sort after all others and tie with each other.
                if (hit1Renderer == null)
                {
                    return hit2Renderer == null ? 0 : 1;
                }
                if (hit2Renderer == null)
                {
                    return -1;
                }

                

                if (hit1Renderer.sortingOrder == hit2Renderer.sortingOrder)
                {
                    return 0;
                }
                else
                {
                    // Higher orders come first: orders 7 and 3 return -1, which puts 7 ahead.
                    if(hit1Renderer.sortingOrder > hit2Renderer.sortingOrder)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            });

            for (int i = 0; i < raycastArray.Length; i++)
            {
                var hit = raycastArray[i];
                if (pickedUpObj != null)
                {
                    var hitRenderer = hit.collider.transform.GetComponent<Renderer>();

                    //if we do not get the renderer on that object, maybe the object has been created by code, not need to check its childs
                    if (hitRenderer == null)
                    {
                        hitRenderer = hit.collider.transform.GetComponentInChildren<Renderer>();
                    }

                    // Example: a candidate of order 5 with 2D hits of order 7 then 3. Hit 7 is
                    // checked for its own object first, and on reaching 3 the candidate takes the
                    // touch. Equal orders go to the 2D hit.
                    if (hitRenderer == null || pickedUpObjSortingOrder > hitRenderer.sortingOrder)
                    {
                        TryAddNewTouch(pFingerId, pickedUpObj);
                        return;
                    }
                    
                    
                }
                MultiTouchObject obj = hit.collider.transform.GetComponent<MultiTouchObject>();

                if (obj == null)
                {
                    obj = hit.transform.GetComponentInParent<MultiTouchObject>();
                }


                if (obj != null && !obj.IsLock && obj.enabled)
                {
                    TryAddNewTouch(pFingerId, obj);
                    return;
                }
            }
                
            OtherTouchDown2D(pScreenPos, pFingerId);
        }

        // This is reached when the 2D checks are off or found no object; a 2D win returns before
        // this point.
        if (pickedUpObj != null)
        {
            TryAddNewTouch(pFingerId, pickedUpObj);
        }
    }

    /// <summary>
    /// Records the pair only when neither the object nor the finger is already mapped, but always
    /// forwards the touch. NewTouch then decides whether the object accepts another finger.
    /// </summary>
    void TryAddNewTouch(int pFingerId, MultiTouchObject obj)
    {
        if (!touchedObjects.ContainsValue(obj.gameObject) && !touchedObjects.ContainsKey(pFingerId))
        {
            touchedObjects.Add(pFingerId, obj.gameObject);
        }
        obj.NewTouch(pFingerId);
    }
    
    /// <summary>
    /// These are hooks for subclasses. The 2D hook runs when no 2D hit took the touch, and the 3D
    /// hook runs on every 3D pass.
    /// </summary>
    protected virtual void OtherTouchDown2D(Vector2 pScreenPos, int pFingerId)
    {

    }

    protected virtual void OtherTouchDown3D(Vector2 pScreenPos, int pFingerId)
    {

    }
}
