/*
 * Runs a horn button in one of two setups, chosen by isFps: a 3D collider in first-person mode, or
 * a 2D collider with sprite highlight and a tutorial hand otherwise. A press plays the horn, bobs
 * the button and flashes hornBip, and it can turn the collider back on 1.3 s later. AnimateHen
 * sends the next hen in hens through three move points. Both coroutines share the collider, and
 * isHenAnimating keeps the press sequence from turning it back on while a hen is still running.
 */
using UnityEngine;

namespace NurseryRhymes
{
    public class BusHorn : MonoBehaviour
    {
        public bool isFps = false;
		public BoxCollider2D hornCollider;
        public BoxCollider fpsHornCollider;
        public GameObject hornBip;
	    public GameObject hornButton;
        public GameObject tutorialHand;
		public SpriteRenderer hornButtonNormal;
		public SpriteRenderer hornButtonShadow;
		public GameObject hornHighlight;
		public AudioSource audioSource;

		public GameObject[] hens;
		public Transform[] henMovePositions;

        /// <summary>
        /// Index of the last hen sent, where -1 means none has gone yet. With three hens,
        /// AnimateHen passes at -1, 0 and 1, so indices 0 to 2 are used and a fourth call does
        /// nothing.
        /// </summary>
        private int henNumber = -1;
		private readonly Vector3 moveAmount = new Vector3(0, 0.12f, 0);
        private Vector3 tutorialHandStartPosition = new Vector3();
        private Vector3 tutorialHandOffSet = new Vector3(0.08f, -0.85f, 0f);
        private Vector3 hornButtonStartPosition = new Vector3();
        /// <summary>
        /// Set while AnimatingHen runs, so AnimatingHornButton leaves the collider off.
        /// AnimatingHen turns it back on itself after 1.4 s.
        /// </summary>
        private bool isHenAnimating = false;

		private void Start()
	    {
            if (!isFps)
            {
                tutorialHandStartPosition = tutorialHand.transform.position;
            }
            hornButtonStartPosition = hornButton.transform.localPosition;
	    }

	    public void HighlightHornButton(bool enable)
		{
			float alpha = enable ? 1 : 0;

			Color color = hornButtonNormal.color;
			color.a = alpha;
			hornButtonNormal.color = color;

			color = hornButtonShadow.color;
			color.a = alpha;
			hornButtonShadow.color = color;

			if (hornHighlight != null)
			{
				hornHighlight.SetActive(enable);
			}

            // The tutorial hand only appears for a kid who has not played this game. Turning the
            // highlight off sends the hand back to the position saved at Start.
            if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
            {
                if (enable)
                {
                    StartCoroutine(EnableTutorialHand());
                }
                else
                {
                    iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 2.5f);
                }
            }
		}

        System.Collections.IEnumerator EnableTutorialHand()
        {
            iTween.MoveTo(tutorialHand, tutorialHandOffSet + hornButton.transform.position, 1.5f);
            yield return Yielders.Get(1.55f);

            // The hand taps every 1.5 s until HighlightHornButton(false) deactivates
            // hornHighlight.
            while (hornHighlight.activeInHierarchy)
            {
                tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(1.5f);
            }
        }

        public void AnimateHornButton(bool resetCollider)
        {
            if (isFps)
            {
                fpsHornCollider.enabled = false;

				// In FPS mode, a press speeds up crossing animals through the parent
				// FPSBusController's animalXingRef, but only while it reports that animals are
				// crossing.
				if (GetComponentInParent<FPSBusController>()) {
					FPSBusController busController = GetComponentInParent<FPSBusController>();
					if (busController.animalXingRef != null && busController.animalXingRef.areAnimalsCrossing == true) {
						busController.animalXingRef.RaiseAnimalSpeed();
					}
				}
            }
            else
            {
			    HighlightHornButton(false);
                hornCollider.enabled = false;
            }

			audioSource.volume = 0.25f;
			audioSource.Play();

			StartCoroutine(AnimatingHornButton(resetCollider));
		}

        System.Collections.IEnumerator AnimatingHornButton(bool resetCollider)
        {
			hornBip.SetActive(true);
			// The button drops 0.12 units below its local rest point and comes back. hornBip is on
			// 0.15 s, off 0.15 s, then on 0.25 s, and the up tween starts at 0.3 s.
			iTween.MoveTo(hornButton, iTween.Hash("position", hornButtonStartPosition - moveAmount, "time", 0.3f, "islocal", true));
			yield return Yielders.Get(0.15f);
			hornBip.SetActive(false);

			yield return Yielders.Get(0.15f);
			hornBip.SetActive(true);
			iTween.MoveTo(hornButton, iTween.Hash("position", hornButtonStartPosition, "time", 0.3f, "islocal", true));
			yield return Yielders.Get(0.25f);
			hornBip.SetActive(false);

			yield return Yielders.Get(0.75f);

            // With resetCollider false, the collider stays off after the press.
            if (resetCollider && !isHenAnimating)
            {
                if (isFps)
                {
                    fpsHornCollider.enabled = true;
                }
                else
                {
                    hornCollider.enabled = true;
                }
            }            
        }

        public void AnimateHen()
        {
            // henNumber++ runs before the coroutine's first yield, so back-to-back calls each see
            // the updated count.
            if (hens[0].activeInHierarchy && henNumber < hens.Length - 1)
            {
                StartCoroutine(AnimatingHen());
            }
        }

        public System.Collections.IEnumerator AnimatingHen()
        {
            isHenAnimating = true;

            if (isFps)
            {
                fpsHornCollider.enabled = false;
            }
            else
            {
                hornCollider.enabled = false;
            }

            henNumber++;
            hens[henNumber].GetComponent<Animator>().SetTrigger("Panic");
            iTween.MoveTo(hens[henNumber], iTween.Hash("position", henMovePositions[0].position, "time", 0.5f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.5f);

            SoundManager.Instance.PlaySound("SFXAudio/poule-panique", 0.15f);
            hens[henNumber].GetComponent<Animator>().SetTrigger("Jump");
            yield return Yielders.Get(0.2f);
            iTween.MoveTo(hens[henNumber], iTween.Hash("position", henMovePositions[1].position, "time", 0.5f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.70f);

            iTween.MoveTo(hens[henNumber], iTween.Hash("position", henMovePositions[2].position, "time", 2f, "easetype", iTween.EaseType.linear));

            if (isFps)
            {
                fpsHornCollider.enabled = true;
            }
            else
            {
                hornCollider.enabled = true;
            }

            isHenAnimating = false;

            // Once the hen at index 2 has left, Mover.SpeedMultiplier is set to 1 after a further
            // 0.25 s.
            if (henNumber == 2)
            {
                yield return Yielders.Get(0.25f);
                Mover.SpeedMultiplier = 1f;
            }

            yield return Yielders.Get(2f);
        }
    }
}
