/*
 * A click plays the rabbit's jump animation and sound. The box collider is disabled for 1.25 s so
 * the jump can't be restarted mid-air.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RabbitClick : MultiTouchButton
{
    protected override void OnClicked()
    {
        base.OnClicked();
        StartCoroutine(RabbitFlip());
    }

    IEnumerator RabbitFlip()
    {
        GetComponent<Animator>().SetTrigger("JumpNormal");
        SoundManager.Instance.PlaySound("SFXAudio/rabbit-jump");
        GetComponent<BoxCollider2D>().enabled = false;
        yield return Yielders.Get(1.25f);
        GetComponent<BoxCollider2D>().enabled = true;
    }
}
