using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tracks every collider currently overlapping this object's trigger.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class ColliderContainer : MonoBehaviour {

    public List<Collider2D> colliderList = new List<Collider2D>();

    private void Awake()
    {        
        colliderList.Clear();

		// Forced to be a trigger so that the enter and exit callbacks fire instead of physical
		// collisions.
		GetComponent<Collider2D>().isTrigger = true;
    }
    public void Remove(Collider2D other)
    {
        colliderList.Remove(other);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A collider is kept only once, even if enter is reported again.
        if (!colliderList.Contains(other)) {
            colliderList.Add(other);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (colliderList.Contains(other)) {
            colliderList.Remove(other);
        }
    }

	/// <summary>
	/// Returns the nearest overlapping object that has the named component, or null when there is
	/// none. Destroyed entries are skipped.
	/// </summary>
	public GameObject Contains(string type) {
        
        // The starting distance is a cap, so objects 99999 or more units away are never chosen.
        float lowestDistance = 99999;
        GameObject closest = null;

		for(int i = 0; i < colliderList.Count; i++) {
            var c = colliderList[i];

			if(c != null) {
				if(c.gameObject.GetComponent(type)) {

                    float dist = Vector3.Distance(c.transform.position, transform.position);
                    if(dist < lowestDistance) {
                        closest = c.gameObject;
                        lowestDistance = dist;
                    }

				}
			}
		}
		return closest;
	}

	public List<GameObject> GetGameObjectsThatContain(System.Type type) {
		List<GameObject> matchingColliders = new List<GameObject>();
		
		for(int i = 0; i < colliderList.Count; i++) {
            var c = colliderList[i];
			if(c != null) {
				// Keeps the overlap order of colliderList, and returns an empty list when nothing
				// matches.
				if(c.gameObject.GetComponent(type)) {
					matchingColliders.Add(c.gameObject);
				}
			}
		}	
		
		return matchingColliders;
	}

	// @returns true if entering object is completely inside a container of the specified type.
	public bool CompletelyIntoColliderWith(string type) {
		// bools are: TopRight, TopLeft, BottomRight, BottomLeft
		bool[] verticesInside = new bool[4];

		// loop over all our colliders inside the trigger box
		for(int i = 0; i < colliderList.Count; i++) {
            // Every matching collider is cast to BoxCollider2D, so a match of another shape
            // throws. This object also needs a BoxCollider2D.
            var c = colliderList[i];
			if(c != null) {
				
				// make sure the collider has a component of the requested type
				if(c.gameObject.GetComponent(type)) {

					// c is the enterable collider and our box collider is the entering one
                    bool[] vInside = GetVerticesInside((BoxCollider2D)c, GetComponent<BoxCollider2D>());

					// these truth values are now OR'd with with previous collider's truth values
					for(int vIdx = 0; vIdx < 4; vIdx++) {
						verticesInside[vIdx] = verticesInside[vIdx] || vInside[vIdx];
					}

				}
			}
		}
		
		// we have all our evaluated true/false from four vertices
		// if any of them are false, then we didn't INSIDE completely and should return false
		for(int i = 0; i < 4; i++) {
			// Returns false when there are no matching colliders, because every corner is still
			// false.
			if(!verticesInside[i]) {
				return false;
			}
		}

		return true;
	}

	bool[] GetVerticesInside(BoxCollider2D enterableCollider, BoxCollider2D enteringCollider) {
		bool[] verticesInside = new bool[4];
		
		Bounds enterableBounds = enterableCollider.bounds;
		Bounds enteringBounds = enteringCollider.bounds;
		
		// Uses axis-aligned world bounds, so rotation of either box is ignored.
		Vector2 pos = enteringBounds.center;
		Vector2 extents = enteringBounds.extents;
		
		Vector2[] points = new Vector2[4];
		points[0] = new Vector2(pos.x+extents.x,pos.y+extents.y);
		points[1] = new Vector2(pos.x-extents.x,pos.y+extents.y);
		points[2] = new Vector2(pos.x+extents.x,pos.y-extents.y);
		points[3] = new Vector2(pos.x-extents.x,pos.y-extents.y);
		
		for(int i = 0; i < 4; i++) {
			Vector2 aPoint = points[i];
			// Bounds.Contains counts points on the edge as inside.
			if(enterableBounds.Contains(aPoint)) {
				verticesInside[i] = true;
			}
		}

		return verticesInside;
	}
}
