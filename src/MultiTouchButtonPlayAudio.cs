/*
 * A click plays one clip from tabClips, chosen at random among all of its entries.
 */
using UnityEngine;
using System;

public class MultiTouchButtonPlayAudio : MultiTouchButton {

    public AudioClip[] tabClips;

    protected override void OnClicked()
    {
        SoundManager.Instance.PlaySound(tabClips[UnityEngine.Random.Range(0, tabClips.Length)]);
    }
}
