/*
 * Runs a two-image carousel for the in-app panel. Two Image objects trade places: one tweens out
 * while the other, holding the new sprite, tweens into the first start position, and then the
 * references swap so illustrationOne names the visible image. Swipes arrive through DoSwipe from
 * the base class. A 20-second Invoke after StartSlides, and a 10-second one after each slide,
 * auto-advance through ChangeSlide. The sliding flag blocks new swipes while a slide coroutine
 * runs, and the dots list follows illustrationsIndex by coloring only the current dot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IllustrationsSlider : SwipableObject
{
#pragma warning disable 0649
    public Animator inAppAnimator;
    /// <summary>
    /// Index of the shown illustration. Both slide coroutines wrap it within 0..3, so illustrations
    /// and illustrationsDots need at least four entries.
    /// </summary>
    private int illustrationsIndex;
    public Transform illustrationOneStartPos;
    public Transform illustrationTwoStartPos;
    public Transform illustrationSlideOutPos;
    public Transform illustrationSlideInPos;
    public GameObject illustrationOne;
    public GameObject illustrationTwo;
    public List<Sprite> illustrations = new List<Sprite>();
    public List<Image> illustrationsDots = new List<Image>();
#pragma warning restore 0649

    private Color blueDots = new Color(0.17f, 0.65f, 0.95f);

    bool sliding;

    private bool isAutoSliding = true;

    private bool canSlide = true;

    private int currentIllus;

    public void StartSlides()
    {
        Invoke("ChangeSlide", 20.0f);
    }

    public void StopSlides()
    {
        CancelInvoke("ChangeSlide");
    }

    public void CloseInAppPanel()
    {
        StopSlides();
        inAppAnimator.SetTrigger("Close");
    }

    /// <summary>
    /// Horizontal movement beyond 0.2 in either direction cancels the pending auto-advance and any
    /// running slide before starting a new one. Smaller swipes, or swipes made during a slide, are
    /// ignored.
    /// </summary>
    protected override void DoSwipe(Vector3 swipe)
    {
        Debug.Log("swipe");
        if (!sliding)
        {
            if (swipe.x < -0.2f)
            {
                Debug.Log("prev");
                StopSlides();
                StopAllCoroutines();
                StartCoroutine(SlidePrev());
            }
            else if (swipe.x > 0.2f)
            {
                Debug.Log("next");
                StopSlides();
                StopAllCoroutines();
                StartCoroutine(SlideNext());
            }
        }
    }

    private void ChangeSlide()
    {
        StartCoroutine(SlidePrev());
    }

    private IEnumerator SlidePrev()
    {
        sliding = true;
        // Steps the index forward with wrap-around, e.g. 3 becomes 0.
        int prevIndex = illustrationsIndex + 1;

        if (prevIndex > 3)
            prevIndex = 0;

        illustrationTwo.GetComponent<Image>().sprite = illustrations[prevIndex];

        for (int a = 0; a < illustrationsDots.Count; ++a)
            illustrationsDots[a].color = Color.white;

        illustrationsDots[prevIndex].color = blueDots;

        iTween.MoveTo(illustrationOne, illustrationSlideOutPos.position, 1.0f);

        yield return Yielders.EndOfFrame;

        iTween.MoveTo(illustrationTwo, illustrationOneStartPos.position, 1.0f);

        // The swap below relies on this wait outlasting the 1-second tweens; repositioning earlier
        // would cut the motion short.
        yield return Yielders.Get(1.25f);

        illustrationOne.transform.position = illustrationTwoStartPos.position;
        GameObject tempGo = illustrationOne;
        illustrationOne = illustrationTwo;
        illustrationTwo = tempGo;

        illustrationsIndex = prevIndex;

        // Cancelling first keeps a single pending auto-advance even when a swipe started this
        // slide.
        CancelInvoke("ChangeSlide");
        Invoke("ChangeSlide", 10.0f);

        sliding = false;
    }

    private IEnumerator SlideNext()
    {
        sliding = true;

        for (int a = 0; a < illustrationsDots.Count; ++a)
            illustrationsDots[a].color = Color.white;

        // Steps the index backward with wrap-around, e.g. 0 becomes 3.
        int nextIndex = illustrationsIndex - 1;
        if (nextIndex < 0)
            nextIndex = 3;

        illustrationTwo.GetComponent<Image>().sprite = illustrations[nextIndex];
        illustrationsDots[nextIndex].color = blueDots;

        iTween.MoveTo(illustrationOne, illustrationSlideInPos.position, 1.0f);

        yield return Yielders.EndOfFrame;

        illustrationTwo.transform.position = illustrationSlideOutPos.position;
        iTween.MoveTo(illustrationTwo, illustrationOneStartPos.position, 1.0f);

        yield return Yielders.Get(1.25f);

        illustrationTwo.transform.position = illustrationOneStartPos.position;
        // The object that slid out is parked at the second start position, as in SlidePrev.
        illustrationOne.transform.position = illustrationTwoStartPos.position;
        GameObject tempGo = illustrationTwo;
        illustrationTwo = illustrationOne;
        illustrationOne = tempGo;

        illustrationsIndex = nextIndex;

        CancelInvoke("ChangeSlide");
        Invoke("ChangeSlide", 10.0f);

        sliding = false;
    }
}
