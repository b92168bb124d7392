/*
 * Turns taps on the charger into battery charging while the plug sits in the bus socket. Each tap
 * adds 0.2 after a wire animation, and a full battery ejects the plug through DraggablePlug.
 * During each step the box collider and the PumpController are switched off, so taps and pumping
 * cannot overlap. Charge or Full switches them back on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ChargerController : MultiTouchButton
{
	public Animator animator;
	public AudioClip chargeSound;
	public BusMaintenance busMaintenance;
	public DraggablePlug draggablePlug;
	public Transform chargeLevelTransform;
	public GameObject unpluggedIconGO;
	public AnimateWire animateWire;
	public GameObject boltEffectPrefab;
	public PumpController pumpRef;
	public bool isFull;

	BoxCollider2D _boxCollider;

	void Start()
	{
		pumpRef.chargeRef = this;

		_boxCollider = GetComponent<BoxCollider2D>();
		unpluggedIconGO.SetActive(true);
		chargeLevelTransform.gameObject.SetActive(false);
		busMaintenance.OpenHatch(true);
	}

	public void Plug(bool p_isPlugged)
	{
		unpluggedIconGO.SetActive(!p_isPlugged);
		chargeLevelTransform.gameObject.SetActive(p_isPlugged);
		
		busMaintenance.ChargerIsPlugged = p_isPlugged;

		if (p_isPlugged)
		{
			SoundManager.Instance.PlaySound("SFXAudio/pop");
		}
	}

	public override void OnTouchDown()
	{
		base.OnTouchDown();

		// Blocks repeat taps until Charge or Full turns the collider back on; a plugged tap on a full
		// battery starts neither, so it turns it back on at once.
		_boxCollider.enabled = false;
		if (busMaintenance.ChargerIsPlugged)
		{
			if (busMaintenance.electricityLevel < 1F)
			{
				SoundManager.Instance.PlaySound(chargeSound);
				animator.SetTrigger("Charge");

				StartCoroutine(Charge(0.25F));
			}
			else
			{
				_boxCollider.enabled = true;
			}
		}
		else
		{
			// An unplugged tap reuses Full to turn input back on after 1.2 s, without the reward.
			animator.SetTrigger("Unplugged");

			StartCoroutine(Full(0.5F, false));
		}
	}

	IEnumerator Charge(float p_duration)
	{
		pumpRef.enabled = false;
		StartCoroutine(animateWire.Animate(p_duration));

		yield return Yielders.Get(p_duration);

		busMaintenance.ChargeBattrery(0.2F);
		// The bar's X scale is the level itself: at 0.6 the bar is 60% of its full width.
		chargeLevelTransform.localScale = new Vector3(busMaintenance.electricityLevel, 1F, 1F);

		if (busMaintenance.electricityLevel >= 1F)
		{
			animator.SetTrigger("Full");
			GameObject bolt = Instantiate(boltEffectPrefab, draggablePlug.transform.position + Vector3.up, Quaternion.identity);
			draggablePlug.ForceUnplug();

			// Full waits 0.6 s, unplugs, then waits 0.7 s more before it re-enables input and
			// plays the reward.
			StartCoroutine(Full(0.6F, true));

		}
		else
		{
			_boxCollider.enabled = true;
			pumpRef.enabled = true;
		}
	}

	/// <summary>
	/// p_charged separates two paths. The full-battery path logs the charge and plays the reward;
	/// the unplugged-tap path only restores input.
	/// </summary>
	IEnumerator Full(float p_duration, bool p_charged)
	{
		pumpRef.enabled = false;

		if (p_charged)
		{
			GoogleAnalyticsSingleton.Instance.LogEvent("Service Station", "Fully Charged", string.Empty);
		}
		
		yield return Yielders.Get(p_duration);

		// Plug(false) also clears BusMaintenance.ChargerIsPlugged and shows the unplugged icon.
		Plug(false);

		yield return Yielders.Get(0.7F);
		pumpRef.enabled = true;
		_boxCollider.enabled = true;

		if (p_charged)
		{
			SoundManager.Instance.PlaySound("sfx/SFX_CleanReward");
		}
	}
}
