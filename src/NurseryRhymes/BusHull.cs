/*
 * Turns a tap on the bus hull into a horn. OnClicked plays the audio and flashes hornBip on for
 * 0.3 s, off for 0.15 s, then on for 0.3 s.
 */
namespace NurseryRhymes
{
    using System.Collections;
    using UnityEngine;

    public class BusHull : MultiTouchButton
    {
        public GameObject hornBip;
        public AudioSource audioSource;

        private bool canClick = true;

        protected override void OnClicked()
        {
            AnimateHornBip();
        }

        public void AnimateHornBip()
        {
            if (canClick)
            {
                // canClick stays false for the whole 0.75 s sequence, so taps during it are
                // ignored rather than restarting it.
                canClick = false;
                audioSource.Play();
                StartCoroutine(AnimatingHornBip());
            }
        }

        private IEnumerator AnimatingHornBip()
        {
            hornBip.SetActive(true);
            yield return Yielders.Get(0.3f);
            hornBip.SetActive(false);

            yield return Yielders.Get(0.15f);
            hornBip.SetActive(true);
            yield return Yielders.Get(0.3f);
            hornBip.SetActive(false);
            canClick = true;
        }
    }
}
