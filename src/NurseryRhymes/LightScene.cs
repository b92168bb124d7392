/*
 * Runs the light room part of the rhyme. Init places a kid with a random skin at the start point
 * and walks it to its target. StartingScene0 then sequences skeleton, kid and nurse animator
 * triggers on fixed delays before switching the halo light on. TriggerNextMove and IncrementStep
 * take any Animator and drive its HeadNShoulders parameters.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

namespace NurseryRhymes
{
	public class LightScene : MonoBehaviour
	{
		public AudioSource audiosource;

		public GameObject lightHalo;

		public Transform nurseTransform;

		public Animator nurseAnimator;

		public SkeletonAnimator nurseSkeletonAnimator;

		public Transform kidTransform;

		public Animator kidAnimator;

		public SkeletonAnimator kidSkeletonAnimator;

		public Transform kidStartingPos;

		public Transform kidTargetPos;

		public string[] kidSkins = new string[4] { "GenericBoy1", "GenericBoy2", "GenericGirl1", "GenericGirl2" };

		public Transform skeletonTransform;

		public Animator skeletonAnimator;

		public SkeletonAnimator skeletonSkeletonAnimator;

		public void EnableLight(bool p_enable)
		{
			lightHalo.SetActive(p_enable);
		}

		public void Init()
		{
			EnableLight(false);
			nurseAnimator.CrossFade("StudyingReport", 0f);
			kidTransform.position = kidStartingPos.position;
			kidSkeletonAnimator.skeleton.SetSkin(kidSkins[Random.Range(0, 4)]);
			// Resets bones and slots to the setup pose so that the newly set skin's attachments
			// are the ones shown.
			kidSkeletonAnimator.skeleton.SetToSetupPose();
			kidAnimator.SetTrigger("StartWalking");
			iTween.MoveTo(kidTransform.gameObject, iTween.Hash("position", kidTargetPos.position, "time", 1.5f, "easetype", iTween.EaseType.linear));
			StartCoroutine(StartingScene0());
		}

		private IEnumerator StartingScene0()
		{
			// Matches the 1.5 s walk tween started in Init, so the kid stops walking as it
			// arrives.
			yield return Yielders.Get(1.5f);
			skeletonAnimator.SetInteger("HeadNShoulders/Step", -1);
			skeletonAnimator.SetTrigger("HeadNShoulders/RideThePod");
			kidAnimator.SetTrigger("StopWalking");
			kidAnimator.SetTrigger("WaveHand");
			yield return Yielders.Get(0.5f);
			nurseAnimator.SetTrigger("HeadNShoulders/NextMove");
			yield return Yielders.Get(0.66666f);
			kidAnimator.SetInteger("HeadNShoulders/Step", -1);
			kidAnimator.SetTrigger("HeadNShoulders/Idle");
			nurseAnimator.SetTrigger("HeadNShoulders/NextMove");
			// Waits one frame before mirroring the nurse by negating its x scale.
			yield return Yielders.EndOfFrame;
			nurseTransform.localScale = new Vector3(nurseTransform.localScale.x * -1f, nurseTransform.localScale.y * 1f, nurseTransform.localScale.z * 1f);
			yield return Yielders.Get(2.16f);
			// The light comes on about 4.83 s after Init: 1.5 + 0.5 + 0.667 s, one frame, then
			// 2.16 s.
			EnableLight(true);
			yield return Yielders.Get(2f);
		}

		public void TriggerNextMove(Animator p_animator)
		{
			p_animator.SetTrigger("HeadNShoulders/NextMove");
		}

		public void IncrementStep(Animator p_animator)
		{
			// StartingScene0 sets Step to -1 on the kid and skeleton animators, so the first call
			// here makes it 0.
			p_animator.SetInteger("HeadNShoulders/Step", p_animator.GetInteger("HeadNShoulders/Step") + 1);
		}
	}
}
