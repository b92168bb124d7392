/*
 * Turns touches into clicks. With onTouchDownClick set, a click fires on touch down and raises
 * OnClickDown. Otherwise it fires on touch up and raises OnClickComplete, but only if the pointer
 * moved at most 5% of the screen width.
 */
using UnityEngine;

public class MultiTouchButton : MultiTouchObject {
    public delegate void StatusUpdateOnClicked(GameObject obj);
    public delegate void StatusUpdateOnDown(GameObject obj);

    public event StatusUpdateOnClicked OnClickComplete;
	public event StatusUpdateOnDown OnClickDown;

    protected Vector3 posOnTouchDown;

    public bool canBeTriggeredOver = false;

    public bool onTouchDownClick = false;

    /// <summary>
    /// This assigns rather than adds, so it replaces every earlier subscriber.
    /// </summary>
    public void AddObserverOnClicked(StatusUpdateOnClicked methode)
    {
        OnClickComplete = new StatusUpdateOnClicked(methode);
    }

	public void AddObserverOnClickedDown(StatusUpdateOnDown methode)
	{
		OnClickDown = new StatusUpdateOnDown(methode);
	}

    // Use this for initialization
    void Start () {
	
	}

    override public void OnTouchDown()
    {
        posOnTouchDown = ScreenPosition;

        if(onTouchDownClick == true) {
            OnClicked();

            if (OnClickDown != null)
            {
                OnClickDown(gameObject);
            }
        }
    }

    override public void OnTouchUp()
	{
        var distanceDrag = Vector2.Distance(ScreenPosition, posOnTouchDown);
		// On a 1080-pixel-wide screen the limit is 54 pixels; a longer drag gives no click.
		if (distanceDrag <= Screen.width * 0.05f && onTouchDownClick == false)
		{
            OnClicked();
			
			if (OnClickComplete != null)
			{
				OnClickComplete(gameObject);
			}
		}
    }

    virtual protected void OnClicked() {}
}
