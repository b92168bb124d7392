/*
 * Handles taps on the bus wheels. HighlightBusWheels shows every wheel effect and, for a kid who
 * has not played before, sends a tutorial hand to tap the effect at index wheelsClicked. A tap on
 * a wheel disables that wheel's collider, removes the highlight and rolls the bus with a sound.
 * wheelsClicked rises after each roll, so the hand's next target is the following effect.
 */
namespace NurseryRhymes
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class BusWheels : MonoBehaviour
    {	
		public GameObject bus;
        public GameObject tutorialHand;
        public AudioClip busSound;
        public List<GameObject> highlightedEffect = new List<GameObject>();

        private int wheelsClicked = 0;
        private bool isHighlighted = false;

		private readonly  Vector3 moveAmount = new Vector3(1, 0, 0);

        private Vector3 tutorialHandStartPosition = new Vector3();
        private Vector3 busStartPosition;

        void Start()
        {
            tutorialHandStartPosition = tutorialHand.transform.position;
            busStartPosition = bus.transform.position;
        }

        public IEnumerator EnableTutorialHand()
        {
            tutorialHand.SetActive(true);
            // Aims the hand 0.7 units below the effect at index wheelsClicked, at z 0.
            iTween.MoveTo(tutorialHand, new Vector3(highlightedEffect[wheelsClicked].transform.position.x, highlightedEffect[wheelsClicked].transform.position.y - 0.7f, 0f), 1.5f);
            yield return Yielders.Get(1.55f);

            while (isHighlighted)
            {
                tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(1.5f);
            }
        }

        public void HighlightBusWheels(bool enable)
        {
            for(int i = 0; i < highlightedEffect.Count; i++)
            {
                highlightedEffect[i].SetActive(enable);
            }

            isHighlighted = enable;

            if (enable)
            {
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
                {
                    StartCoroutine(EnableTutorialHand());
                }                
            }
            else
            {
                // Unlike the enable path, this sends the hand home whether or not the kid has
                // played before.
                iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 1.5f);
            }
        }

        public void AnimateBus(GameObject go = null)
        {
            if (go != null)
            {
                go.GetComponent<BoxCollider2D>().enabled = false;
            }

            HighlightBusWheels(false);
            // With no arguments, this binds to the parameterless overload, so it is not a
            // recursive call. That overload only rolls the bus and plays the sound.
            AnimateBus();           
        }

        public void AnimateBus()
        {
            StartCoroutine(AnimatingBus());
            SoundManager.Instance.RefreshCamera();
            SoundManager.Instance.PlaySound(busSound, 0.25f);
        }

        IEnumerator AnimatingBus()
        {
			// Rolls the bus 1 unit left in 0.666 s and back in 1 s, from where it stood at Start, so
			// a tap during an earlier roll does not take a mid-roll position as home.
			iTween.MoveTo(bus, iTween.Hash("position", busStartPosition - moveAmount , "time", 0.666f, "easetype", iTween.EaseType.easeInOutQuad));

			yield return Yielders.Get(0.666f);

			iTween.MoveTo(bus, iTween.Hash("position", busStartPosition , "time", 1f, "easetype", iTween.EaseType.easeInOutQuad));

			yield return Yielders.Get(1f);

            // wheelsClicked goes up only after the 1.666 s roll ends, so a tutorial started during
            // a roll still aims at the current effect.
            wheelsClicked++;
		}
	}
}
