/*
 * Drives a paint cannon's colour, particles, sound and animation. SetCanonColor tints every fume
 * particle system and the pipe image. PaintBus does the same with a given colour, triggers Paint,
 * starts the fumes and spray sound after 0.3 s, and triggers StopPaint 0.5 s later. PaintCarNoAnim
 * takes the pipe's current colour, so it sprays whatever SetCanonColor or PaintBus last set, and
 * it skips the Paint trigger.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;

public class PaintCanonController : MonoBehaviour {

    public Animator paintCannonAnimator;
    public Image cannonPipe;
	public Sprite paintOff;
	public Sprite paintOn;
    public AudioClip spraySound;

    public List<ParticleSystem> paintFumes = new List<ParticleSystem>();

	public void SetCanonColor(Color paintColor)
	{
		for (int i = 0; i < paintFumes.Count; i++)
		{
			// The main module is a struct view onto the particle system, so setting startColor on
			// this local copy still changes the system without writing it back.
			var paintParticle = paintFumes[i].main;
			paintParticle.startColor = paintColor;
		}

		cannonPipe.color = paintColor;
	}

    public void CallPaintCoroutine(Color paintColor)
    {
        StartCoroutine(PaintBus(paintColor));
    }

    public  void CallPaintNoAnimCoroutine()
    {
        StartCoroutine(PaintCarNoAnim());
    }

    IEnumerator PaintBus(Color paintColor)
    {
        for (int i = 0; i < paintFumes.Count; i++)
        {
            var paintParticle = paintFumes[i].main;
            paintParticle.startColor = paintColor;
        }

        cannonPipe.color = paintColor;
        // Speed is forced to 1 before the trigger so the Paint animation plays at normal rate even
        // if the speed was changed elsewhere.
        paintCannonAnimator.speed = 1;
        paintCannonAnimator.SetTrigger("Paint");
        yield return Yielders.Get(0.3f);
        for (int i = 0; i < paintFumes.Count; i++)
        {
            paintFumes[i].Play();
        }
        SoundManager.Instance.PlaySound(spraySound);
        // The whole sequence lasts about 0.8 s: 0.3 s before the fumes, then 0.5 s of spraying.
        yield return Yielders.Get(0.5f);
        paintCannonAnimator.SetTrigger("StopPaint");
    }

    IEnumerator PaintCarNoAnim()
    {
        for (int i = 0; i < paintFumes.Count; i++)
        {
            var paintParticle = paintFumes[i].main;
            paintParticle.startColor = cannonPipe.color;
        }

		SoundManager.Instance.PlaySound(spraySound);
        for (int i = 0; i < paintFumes.Count; i++)
        {
            paintFumes[i].Play();
        }
        // The fumes start at once here, so StopPaint follows 0.5 s after the spray begins.
        yield return Yielders.Get(0.5f);
        paintCannonAnimator.SetTrigger("StopPaint");
    }
}
