/*
 * Runs the scanner room part of the rhyme. Init gives the scanned skeleton and the kid random
 * skins and starts the skeleton dancing. TurnOffScanner later plays a timed sequence: the kid
 * walks up and presses the button, the scanner turns off, and the skeleton fades out.
 * kidCurrentSkin links the two steps, since the sequence switches the kid to its Back variant and
 * then restores it.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class ScannerScene : MonoBehaviour
{
	public string[] skeletonSkins = new string[4] { "GenericBoy1Skeleton", "GenericBoy2Skeleton", "GenericGirl1Skeleton", "GenericGirl2Skeleton" };

	public string[] kidSkins = new string[4] { "GenericBoy1", "GenericBoy2", "GenericGirl1", "GenericGirl2" };

	public Animator skeletonAnimator;

	public SkeletonAnimator skeletonSkeletonAnimator;

	public Animator scannerAnimator;

	public BoneFollower boneFollower;

	public Animator focusAnimator;

	public ParticleSystem focusPulseParticles;

	public GameObject kidGO;

	public Transform kidStartingPos;

	public Transform kidTargetPos;

	public Animator kidAnimator;

	public SkeletonAnimator kidSkeletonAnimator;

	private string kidCurrentSkin;

	public void Init()
	{
		skeletonSkeletonAnimator.skeleton.SetSkin(skeletonSkins[Random.Range(0, 4)]);
		skeletonSkeletonAnimator.skeleton.SetToSetupPose();
		// Draws the skeleton at sorting order 40 and makes the BoneFollower track this skeleton's
		// bones.
		skeletonSkeletonAnimator.GetComponent<MeshRenderer>().sortingOrder = 40;
		boneFollower.skeletonRenderer = skeletonSkeletonAnimator;
		skeletonAnimator.SetTrigger("HeadNShoulders/Dance");
		kidGO.transform.position = kidStartingPos.position;
		kidCurrentSkin = kidSkins[Random.Range(0, 4)];
		kidSkeletonAnimator.skeleton.SetSkin(kidCurrentSkin);
		kidSkeletonAnimator.skeleton.SetToSetupPose();
	}

	public void TurnOffScanner()
	{
		StartCoroutine(TurningOffScanner());
	}

	private IEnumerator TurningOffScanner()
	{
		yield return Yielders.Get(4f);
		kidAnimator.SetTrigger("StartWalking");
		iTween.MoveTo(kidGO, iTween.Hash("position", kidTargetPos.position, "time", 1.5f, "easetype", iTween.EaseType.linear));
		yield return Yielders.Get(1.5f);
		kidAnimator.SetTrigger("Idle");
		// The back skin name is the front one plus Back, e.g. GenericBoy1 becomes GenericBoy1Back.
		kidSkeletonAnimator.skeleton.SetSkin(kidCurrentSkin + "Back");
		kidSkeletonAnimator.skeleton.SetToSetupPose();
		kidAnimator.SetTrigger("HeadNShoulders/PushButton");
		yield return Yielders.Get(13f / 15f);
		scannerAnimator.SetTrigger("TurnOff");
		yield return Yielders.Get(2f / 3f);
		float delay = 0f;
		// Fades the skeleton-wide alpha to 0 over about 0.25 s by subtracting deltaTime / 0.25
		// each frame; at 60 fps that is about 0.067 per frame, roughly 15 frames, clamped at 0.
		while (delay < 0.25f)
		{
			delay += Time.deltaTime;
			skeletonSkeletonAnimator.skeleton.A -= Time.deltaTime / 0.25f;
			if (skeletonSkeletonAnimator.skeleton.A < 0f)
			{
				skeletonSkeletonAnimator.skeleton.A = 0f;
			}
			yield return Yielders.EndOfFrame;
		}
		// Sets alpha to exactly 0 in case the loop ended with a small remainder, then restores the
		// kid's front skin.
		skeletonSkeletonAnimator.skeleton.A = 0f;
		kidSkeletonAnimator.skeleton.SetSkin(kidCurrentSkin);
		kidSkeletonAnimator.skeleton.SetToSetupPose();
		yield return Yielders.Get(0.5f);
		kidAnimator.SetTrigger("WaveHandLoop");
	}

	public void TriggerNextMove(Animator p_animator)
	{
		p_animator.SetTrigger("HeadNShoulders/NextMove");
	}

	public void IncrementStep(Animator p_animator)
	{
		p_animator.SetInteger("HeadNShoulders/Step", p_animator.GetInteger("HeadNShoulders/Step") + 1);
	}
}
