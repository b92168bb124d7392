/*
 * Per-scene settings: how many actions complete the scene, timing values, the colliders enabled
 * during the loop, and the Inspector events the manager fires at each phase.
 */
using UnityEngine;

namespace NurseryRhymes
{
	[System.Serializable]
	public class Scene
	{
		public int actionNumberToComplete;

		public float partTwoDelay;

		public float outroDelay;

		public BoxCollider2D[] interactionColliders;

		public UnityEngine.Events.UnityEvent OnStartIntro;

		public UnityEngine.Events.UnityEvent OnStartLoop;

		public UnityEngine.Events.UnityEvent OnStartTuto;

		public UnityEngine.Events.UnityEvent OnTriggerAction;

		public UnityEngine.Events.UnityEvent OnStartOutro;
	}
}
