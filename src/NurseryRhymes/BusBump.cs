/*
 * Handles the bus passengers: it highlights the kids that can still be tapped, guides a first-time
 * player with a tutorial hand, and plays a short bump where the camera dips while a kid hops. A
 * kid's enabled BoxCollider2D marks it as still tappable, and AnimateCharacter turns it off so
 * later highlights skip that kid. The highlight alpha written into each kid's _BlinkingColor
 * material property also tells MoveTutorialHand when to stop tapping. AnimateBumps instead walks
 * the list in order through index, gated by canClickNextKid.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace NurseryRhymes
{
	public class BusBump : MonoBehaviour
	{
		public GameObject cam;

		public GameObject tutorialHand;

		public List<GameObject> characters;

		private int index;

		private readonly Vector3 camMoveAmount = new Vector3(0f, 0.2f, 0f);

		private readonly Vector3 characterMoveAmount = new Vector3(0f, 0.3f, 0f);

		private Vector3 tutorialHandStartPosition = Vector3.zero;

		/// <summary>
		/// Cleared while a bump plays and set again 0.8 s after it starts (0.25 s out plus 0.55 s
		/// wait), so AnimateBumps ignores taps in that window.
		/// </summary>
		private bool canClickNextKid = true;

		private void Start()
		{
			tutorialHandStartPosition = tutorialHand.transform.position;
		}

		public void ResetIndex()
		{
			index = 0;
		}

		public void HighlightCharactersHead(bool enable)
		{
			for (int i = 0; i < characters.Count; i++)
			{
				if (characters[i].GetComponent<BoxCollider2D>().enabled)
				{
					HightLightKid(i, enable);
				}
			}
			if (enable)
			{
				// The tutorial hand appears only while the current kid has not finished this
				// rhyme; EndSong in NurseryRhymesManager sets that flag.
				if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
				{
					StartCoroutine(MoveTutorialHand());
				}
			}
			else if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
			{
				iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 1.5f);
			}
		}

		private void HightLightKid(int kidIndex, bool enable)
		{
			SkeletonAnimator skeletonAnimator = characters[kidIndex].GetComponentInChildren<SkeletonAnimator>();
			string initialSkinName = skeletonAnimator.initialSkinName;
			// Replaces the last four characters with HighlightedBack, e.g. an initial skin
			// GenericBoy1Back gives GenericBoy1HighlightedBack; the name needs at least four
			// characters or Remove throws.
			string skinName = skeletonAnimator.initialSkinName.Remove(skeletonAnimator.initialSkinName.Length - 4, 4) + "HighlightedBack";
			skeletonAnimator.skeleton.SetSkin(enable ? skinName : initialSkinName);
			skeletonAnimator.skeleton.SetToSetupPose();
			Color color = new Color(1f, 1f, 1f, enable ? 0.25f : 0f);
			// Sets the first material at once; StartKidBlink writes the same color to every
			// material 0.2 s later.
			skeletonAnimator.gameObject.GetComponent<MeshRenderer>().material.SetColor("_BlinkingColor", color);
			StartCoroutine(StartKidBlink(color, kidIndex));
		}

		private IEnumerator MoveTutorialHand()
		{
			// Random.Range with ints excludes the upper bound, so a kid from 0 to 3 is picked, and
			// it is redrawn until its collider is still enabled.
			int randomIndex = Random.Range(0, 4);
			Debug.Log(randomIndex);
			while (!characters[randomIndex].GetComponent<BoxCollider2D>().enabled)
			{
				randomIndex = Random.Range(0, 4);
			}
			tutorialHand.SetActive(true);
			iTween.MoveTo(tutorialHand, characters[randomIndex].transform.position, 1.5f);
			yield return Yielders.Get(1.55f);
			// Keeps tapping every 1.5 s until HighlightCharactersHead(false) sets this kid's blink
			// alpha back to 0.
			while (characters[randomIndex].GetComponentInChildren<MeshRenderer>().materials[0].GetColor("_BlinkingColor").a > 0f)
			{
				tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
				yield return Yielders.Get(1.5f);
			}
		}

		private IEnumerator StartKidBlink(Color blinkColor, int charIndex)
		{
			yield return Yielders.Get(0.2f);
			SkeletonAnimator blinkingCharacter = characters[charIndex].GetComponentInChildren<SkeletonAnimator>();
			for (int i = 0; i < blinkingCharacter.GetComponent<MeshRenderer>().materials.Length; i++)
			{
				blinkingCharacter.GetComponent<MeshRenderer>().materials[i].SetColor("_BlinkingColor", blinkColor);
			}
		}

		public void AnimateBumps()
		{
			if (canClickNextKid)
			{
				StartCoroutine(AnimatingCharacter(characters[index]));
				index++;
			}
		}

		public void AnimateCharacter(GameObject go)
		{
			HighlightCharactersHead(false);
			go.GetComponent<BoxCollider2D>().enabled = false;
			StartCoroutine(AnimatingCharacter(go));
		}

		private IEnumerator AnimatingCharacter(GameObject character)
		{
			canClickNextKid = false;
			if (character.name.Contains("Boy"))
			{
				SoundManager.Instance.PlaySound("sfx/SFX_Avatar_Happy_Boy_05", 0.75f);
			}
			else
			{
				SoundManager.Instance.PlaySound("sfx/SFX_Avatar_Happy_Girl_02", 0.75f);
			}
			Vector3 camStartPosition = cam.transform.position;
			Vector3 characterStartPosition = character.transform.position;
			iTween.MoveTo(cam, iTween.Hash("position", camStartPosition - camMoveAmount, "time", 0.25f, "easetype", iTween.EaseType.easeInOutQuad));
			iTween.MoveTo(character, iTween.Hash("position", characterStartPosition + characterMoveAmount, "time", 0.25f, "easetype", iTween.EaseType.easeOutQuad));
			yield return Yielders.Get(0.25f);
			iTween.MoveTo(cam, iTween.Hash("position", camStartPosition, "time", 0.25f, "easetype", iTween.EaseType.easeInOutQuad));
			iTween.MoveTo(character, iTween.Hash("position", characterStartPosition, "time", 0.25f, "easetype", iTween.EaseType.easeInQuad));
			yield return Yielders.Get(0.55f);
			canClickNextKid = true;
		}
	}
}
