/*
 * A finger-following trigger that presses any MultiTouchButton flagged canBeTriggeredOver when it
 * slides onto that button.
 */
using UnityEngine;

public class MultiTouchDraggedCollider : MonoBehaviour {

    public int fingerId;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<MultiTouchButton>() && other.GetComponent<MultiTouchButton> ().canBeTriggeredOver)
        {
            other.GetComponent<MultiTouchButton>().OnTouchDown();
        } 
    }
}
