using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tapping the wiper collider runs a full wipe; the collider is switched off during the wipe so
/// further taps are ignored until it ends.
/// </summary>
public class FPSBusWipers : MultiTouchObject
{
	/// <summary>
	/// Collider in which the player needs to tap to pull up the wiper
	/// </summary>
	public BoxCollider wiperCollider;

	/// <summary>
	/// The bus the wipers.
	/// </summary>
	public FPSBusController bus;

	/// <summary>
	/// The wiper left.
	/// </summary>
	public GameObject wiperLeft;

	/// <summary>
	/// The wiper right.
	/// </summary>
	public GameObject wiperRight;

	/// <summary>
	/// The wiper sound
	/// </summary>
	public AudioClip wiperSound;

	/// <summary>
	/// The wipers start eulers angles.
	/// </summary>
	private Vector3 rightWiperStartEulers = new Vector3(0, 0, 0), leftWiperStartEulers = new Vector3(0, 0, 0);

	/// <summary>
	/// The quantity of degrees (rotation amount) the wipers are gonna rotate of
	/// </summary>
	private readonly Vector3 rotationAmount = new Vector3(0, 0, 75);

	/// <summary>
	/// Is blot spawned.
	/// </summary>
	private bool blotsAreSpawned;

	/// <summary>
	/// Did spawn blots.
	/// </summary>
	private bool spawnedBlots;

	// Private wiper collider offset
	private Vector3 wiperColliderOffset = new Vector3(0, 0.1f, 0);

	// Tutorial's hand start position
	private Vector3 tutorialHandStartPosition = new Vector3();

	public override void OnTouchDown()
	{
		base.OnTouchDown();

		// Passing true disables the collider for the wipe and re-enables it afterwards; passing
		// false leaves the collider untouched.
		AnimateWiper(true);
	}

	public override void OnTouchUp()
	{
		base.OnTouchUp();
	}

	/// <summary>
	/// Spawns blot.
	/// </summary>
	public void SpawnBlot()
	{
		blotsAreSpawned = true;

		// Started by name so it could be stopped by name with StopCoroutine.
		StartCoroutine("SpawnBlotsWithDelay");
	}

	/// <summary>
	/// Animates the wiper.
	/// </summary>
	public void AnimateWiper(bool resetCollider)
	{
		// Disabling wiper collider 
		if (resetCollider)
			wiperCollider.enabled = false;

		// Animating the wiper a first time
		StartCoroutine(AnimatingWiper(wiperLeft, resetCollider));
		// Both wipers run as separate coroutines, so each re-enables the collider and sets snow
		// accumulation when it finishes.
		StartCoroutine(AnimatingWiper(wiperRight, resetCollider));

		// Eraising the blot
		EraseBlot();
	}

	/// <summary>
	/// Animating the wiper
	/// </summary>
	/// <param name="wiperGO">Wiper GO.</param>
	private IEnumerator AnimatingWiper(GameObject wiperGO, bool resetCollider)
	{
		// First sound
		SoundManager.Instance.PlaySound(wiperSound, 0.25f);
		// The one-shot source is read right after PlaySound, so it must be the object that call
		// just created.
		SoundManager.Instance.LastOneShotAudioGameObject.GetComponent<AudioSource>().playOnAwake = false;

		// Wiper start rotation stock 
		Vector3 wiperStartRotation = wiperGO.transform.localEulerAngles;

		// Wiper First Animation
		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation + rotationAmount,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		// Each swing lasts 0.1666 s and the wait is 0.1667 s, so each tween ends just before the
		// next one starts from the reached angle.
		yield return Yielders.Get(0.1667f);

		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		yield return Yielders.Get(0.1667f);

		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation + rotationAmount,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		yield return Yielders.Get(0.1667f);

		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		yield return Yielders.Get(0.1667f);

		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation + rotationAmount,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		yield return Yielders.Get(0.1667f);

		iTween.RotateTo(
			wiperGO,
			iTween.Hash(
				"rotation", wiperStartRotation,
				"time", 0.1666f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutQuad
			)
		);

		// Three out-and-back swings take about 1 s, then a 0.3 s pause before the wiper can be
		// tapped again.
		yield return Yielders.Get(0.3f);

		if (resetCollider)
			wiperCollider.enabled = true;

		// Set after every wipe, so dirt builds up again once the windshield has been cleared.
		bus.isSnowAccumulation = true;
	}

	/// <summary>
	/// Erases the blot.
	/// </summary>
	public void EraseBlot()
	{
		StartCoroutine(ErasingBlot());
	}

	private IEnumerator ErasingBlot()
	{
		// A half-swing delay lines up the fading with the first pass of the wipers.
		yield return Yielders.Get(0.08333f);

		// Six steps of 0.025 remove 0.15 alpha per wipe, one step per swing; alpha is never
		// clamped here.
		for (int i = 0; i < 6; i++)
		{
			SubstractAlpha();
			yield return Yielders.Get(0.1666f);
		}
	}

	/// <summary>
	/// Substracts the alpha.
	/// </summary>
	private void SubstractAlpha()
	{
		// The RGB is always reset to white, so only the alpha carries over between wipes.
		bus.dirtyWindshield.GetComponent<MeshRenderer>().material.color
		 =
			new Color(
				1,
				1,
				1,
				bus.dirtyWindshield.GetComponent<MeshRenderer>().material.color.a - 0.025f
			);
	}
}
