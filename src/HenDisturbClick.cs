/*
 * A click on this button disturbs the referenced hen after base handling.
 */
using UnityEngine;

public class HenDisturbClick : MultiTouchButton
{
    public HenDisturb henDisturdRef;

    protected override void OnClicked()
    {
        base.OnClicked();

        henDisturdRef.DisturbHen();
    }
}
