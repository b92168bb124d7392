/*
 * Pump button that inflates the tires. A press disables its own collider. When air is below 1 it
 * plays the pump animation and sound, animates each inflation part and calls InflateTires(.1,
 * duration). It re-enables its own and the charger's colliders after about 0.7 seconds. When the
 * tires are full it plays Full and re-enables after 0.5 seconds. Pump also sets the plug position
 * while the charger is plugged and resets it at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PumpController : MultiTouchButton
{
	public Animator animator;
	public AudioClip pumpSound;
	public BusMaintenance busMaintenance;
	public AnimateInflation[] animateInflations;
	public DraggablePlug draggablePlug;

	public ChargerController chargeRef;

	private bool isFull = false;

	private BoxCollider2D _boxCollider;

	private void Start()
	{
		_boxCollider = GetComponent<BoxCollider2D>();
	}

	public override void OnTouchDown()
	{
		base.OnTouchDown();

		// Blocks further presses until the started coroutine re-enables it.
		_boxCollider.enabled = false;

		if (busMaintenance.airLevel < 1f)
		{
			animator.SetTrigger("Pump");
			SoundManager.Instance.PlaySound(pumpSound);
			StartCoroutine(Pump(.25f));
		}
		else
		{
			animator.SetTrigger("Full");
			StartCoroutine(Full(.5f));
		}

	}

	public void ToggleCollider(bool enabled)
    {
		_boxCollider.enabled = enabled;
    }

	IEnumerator Pump(float p_duration)
	{
		chargeRef.GetComponent<BoxCollider2D>().enabled = false;

		yield return Yielders.Get(0.2f);

		if (busMaintenance.ChargerIsPlugged)
		{
			draggablePlug.UpdatePlugPosition(true);
		}

		foreach(var l_animateInflation in animateInflations)
        {
			// With the 0.25 duration each inflation animation runs 0.45 seconds.
			StartCoroutine(l_animateInflation.Animate(p_duration * 1.8f));
		}

		yield return Yielders.Get(p_duration);

		busMaintenance.InflateTires(.1f, p_duration);

		yield return Yielders.Get(p_duration);

		_boxCollider.enabled = true;
		chargeRef.GetComponent<BoxCollider2D>().enabled = true;

		if (busMaintenance.ChargerIsPlugged)
		{
			draggablePlug.UpdatePlugPosition(false);
		}
	}

	IEnumerator Full(float p_duration)
	{
		yield return Yielders.Get(p_duration);

		_boxCollider.enabled = true;
	}
}
