/*
 * Handles a press on one of two bus buttons. The starter starts a stopped engine unless the run is
 * over, or boosts a running one, tinting the icon yellow for a second when spline speed is already
 * at least 2.5. The other button stops a running bus. AnimateButton moves both buttons to fixed
 * local heights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BusStarter : MultiTouchObject
{
    public bool isStarter = false;
    public GameObject thisButton;
    public GameObject icon;
    public GameObject otherButton;

    public FPSBusEngine engineRef;
    /// <summary>
    /// Set while a tint runs so presses during it start no overlapping tint; cleared when the
    /// coroutine ends.
    /// </summary>
    bool isColoringIcon;
    bool canClick = true;

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        if (isStarter && !engineRef.IsStarted && !engineRef.isOver)
        {

            engineRef.StartBus();
        }
        else if (isStarter && engineRef.IsStarted && engineRef.canBoost)
        {
            if(engineRef.splineWalker.speed >= 2.5f && icon != null && !isColoringIcon)
            {
                isColoringIcon = true;
                StartCoroutine(ColorIcon());
            }

            engineRef.CallBoost();
        }
        else if (!isStarter && engineRef.IsStarted)
        {
            engineRef.StopBus(0f, 0.25f);
        }
    }

    IEnumerator ColorIcon()
    {
        iTween.ColorTo(icon, Color.yellow, 0.25f);
        yield return Yielders.Get(1f);
        iTween.ColorTo(icon, Color.white, 0.5f);
        isColoringIcon = false;
    }

    public void AnimateButton()
    {
        iTween.MoveTo(thisButton, iTween.Hash("y", 0.025f, "time", 0.5f, "islocal", true));
        iTween.MoveTo(otherButton, iTween.Hash("y", 0.18f, "time", 0.5f, "islocal", true));
    }
}
