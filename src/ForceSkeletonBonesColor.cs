/*
 * Overrides a Spine skeleton's slot colors every frame: the listed body slots are forced to opaque
 * white and the head slots are made fully transparent. Start resolves the names to slots once, in
 * array order, and LateUpdate reuses those cached slots, so each name must exist in the child
 * skeleton.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class ForceSkeletonBonesColor : MonoBehaviour
{
	private SkeletonAnimator skeletonAnimator;

	private string[] skeletonSlotsNames = new string[30]
	{
		"SkeletonSkull", "SkeletonBody", "SkeletonClavicleL", "SkeletonShoulderArmJointL", "SkeletonArmL", "SkeletonElbowArmJointL", "SkeletonElbowL", "SkeletonElbowForearmJointL", "SkeletonForearmL", "SkeletonWristArmJointL",
		"SkeletonHandL", "SkeletonClavicleR", "SkeletonShoulderArmJointR", "SkeletonArmR", "SkeletonElbowArmJointR", "SkeletonElbowR", "SkeletonElbowForearmJointR", "SkeletonForearmR", "SkeletonWristArmJointR", "SkeletonHandR",
		"SkeletonPelvisL", "SkeletonLegL", "SkeletonKneeL", "SkeletonShinL", "SkeletonFootL", "SkeletonPelvisR", "SkeletonLegR", "SkeletonKneeR", "SkeletonShinR", "SkeletonFootR"
	};

	private Slot[] skeletonSlots;

	private string[] skeletonHeadSlotsNames = new string[5] { "SkeletonMouth", "SkeletonNose", "SkeletonEyes", "SkeletonEarL", "SkeletonEarR" };

	private Slot[] skeletonHeadSlots;

	private void Start()
	{
		skeletonAnimator = GetComponentInChildren<SkeletonAnimator>();
		skeletonSlots = new Slot[skeletonSlotsNames.Length];
		for (int i = 0; i < skeletonSlots.Length; i++)
		{
			skeletonSlots[i] = skeletonAnimator.skeleton.FindSlot(skeletonSlotsNames[i]);
		}
		skeletonHeadSlots = new Slot[skeletonHeadSlotsNames.Length];
		for (int j = 0; j < skeletonHeadSlots.Length; j++)
		{
			skeletonHeadSlots[j] = skeletonAnimator.skeleton.FindSlot(skeletonHeadSlotsNames[j]);
		}
	}

	/// <summary>
	/// Runs after every Update of the frame, so any slot color or alpha set during Update, for
	/// example by animation, is replaced here.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < skeletonSlots.Length; i++)
		{
			skeletonSlots[i].SetColor(Color.white);
		}
		for (int j = 0; j < skeletonHeadSlots.Length; j++)
		{
			// Only alpha changes here; the head slots keep their RGB values.
			skeletonHeadSlots[j].A = 0f;
		}
	}
}
