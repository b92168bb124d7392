/*
 * Plays a configurable set of feedback effects on click, then ignores clicks for duration seconds.
 * OnClicked logs the click and fires each effect whose field is set: the animator trigger,
 * particles, the clip or clip path, the punch tweens and an upward impulse on the rigidbody.
 * OnClicked clears canClick, and EnableClick restores it through Invoke.
 */
using UnityEngine;
using Spine.Unity;

public class GenericFeedbackButton : MultiTouchButton
{
	#region Variables
	public Animator animator;
	public string animationToTrigger;
	public SkeletonAnimator skeletonAnimator;
	public ParticleSystem particles;
	public AudioClip audioClip;
	public string audioClipPath = string.Empty;
	public Vector3 punchPosition;
	public Vector3 punchRotate;
	public Vector3 punchScale;
	public Vector3 movePosition;
	public Rigidbody2D rigidbody;
	public float duration; // used to take care of some buttons that don't finish their animation lock or tween on their own

	private bool canClick = true;
	#endregion

	#region API
	protected override void OnClicked()
	{
		if(canClick)
		{
			GoogleAnalyticsSingleton.Instance.LogEvent("Clicked Object", gameObject.name, string.Empty);
			canClick = false;

			if (animator != null)
			{
				if (string.IsNullOrEmpty(animationToTrigger))
				{
					// An empty trigger name is replaced once and kept, so later clicks reuse the
					// default.
					animationToTrigger = "TriggerAction";
				}
				animator.SetTrigger(animationToTrigger);
			}

			if (particles != null)
			{
				particles.Play();
			}

			if (audioClip != null)
			{
				SoundManager.Instance.RefreshCamera();
				SoundManager.Instance.PlaySound(audioClip);
			}
			if (audioClipPath != string.Empty) {
				SoundManager.Instance.RefreshCamera();
				SoundManager.Instance.PlaySound(audioClipPath);
			}
			
			// A zero vector has a squared magnitude of 0, so a punch field left at its default
			// skips that tween.
			if (punchPosition.sqrMagnitude > 0)
			{
				iTween.PunchPosition(gameObject, punchPosition, 0.5f);
			}

			if (punchRotate.sqrMagnitude > 0)
			{
				iTween.PunchRotation(gameObject, punchRotate, 0.5f);
			}
			
			if (punchScale.sqrMagnitude > 0)
			{
				iTween.PunchScale(gameObject, punchScale, 0.5f);
			}			
			
			if (rigidbody != null)
			{
				// The impulse follows the body's own up direction, so a rotated object is pushed
				// along its tilt.
				rigidbody.AddForce(rigidbody.gameObject.transform.up * 25, ForceMode2D.Impulse);
			}

			Invoke("EnableClick", duration);
		}
	}

	public void EnableClick()
	{
		canClick = true;
	}
	#endregion
}
