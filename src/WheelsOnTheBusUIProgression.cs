/*
 * Shows a row of progress stars. Init rebuilds starCount empty stars, TurnOnStar flies a star from
 * the pointer to the next free slot, and CompleteTurningOnStar lights that slot when the flight
 * lands. completedSerie counts launches and turnedOnStars counts landings, so launches can run
 * ahead of landings. Once every star has landed, CompleteAllStars sends them flying off one by
 * one; TurnOffStar undoes the last landed star. Init runs on each enable and must finish before
 * TurnOnStar reads the stars array.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WheelsOnTheBusUIProgression : MonoBehaviour
{
    [Header("UI star count")]
    public GameObject starPrefab;
    public Transform starParent;
    public Sprite TurnedOnStarSprite;
    public Sprite TurnedOffStarSprite;

    [HideInInspector]
    public int starCount;

    [Header("Flying Star")]
    public GameObject flyingStarParent;
    public GameObject flyingStarPrefab;
    public GameObject starHaloPrefab;
    public GameObject starParticlesPrefab;
    public bool isWheelsOnTheBus;

    private int completedSerie;
    private int turnedOnStars;
    private GameObject[] stars;

    private void OnEnable()
    {
        StartCoroutine(Init());
    }

    public IEnumerator Init()
    {
        // Waits, checking at the end of each frame, until at most one object tagged "Finish"
        // exists.
        while (GameObject.FindGameObjectsWithTag("Finish").Length > 1)
        {
            yield return Yielders.EndOfFrame;
        }

        if (starParent.transform.childCount > 0)
        {
            // Destroy takes effect at the end of the frame; the new stars below replace the old
            // ones.
            foreach (Transform child in starParent)
            {
                Destroy(child.gameObject);
            }
        }

        completedSerie = 0;
        turnedOnStars = 0;
        stars = new GameObject[starCount];
        for (int i = 0; i < starCount; i++)
        {
            // Passing false keeps the prefab's local transform under the parent.
            stars[i] = Instantiate(starPrefab, starParent, false);
        }

        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public void TurnOnStar(Vector3 mousePosition)
    {
        // Launches only while a free slot remains; with starCount 3, a fourth call does nothing.
        if (stars.Length > completedSerie)
        {
            GameObject flyingStar = Instantiate(flyingStarPrefab, Input.mousePosition, Quaternion.identity, flyingStarParent.transform);
            // The slot index travels in the hash because completedSerie is incremented right
            // after; the callback lights the right slot even if more stars were launched
            // meanwhile. With a speed of 1000, flight time depends on distance.
            iTween.MoveTo(flyingStar, iTween.Hash("position", stars[completedSerie].transform.position, "speed", 1000, "easetype", iTween.EaseType.linear, "oncomplete", "CompleteTurningOnStar", "oncompleteparams", iTween.Hash("pFlyingStar", flyingStar, "pCompletedSerie", completedSerie), "oncompletetarget", this.gameObject));
            completedSerie++;
        }
    }

    public void CompleteTurningOnStar(object pParams)
    {
        Hashtable hash = (Hashtable)pParams;
        GameObject flyingStar = (GameObject)hash["pFlyingStar"];
        // This local shadows the field and holds the index taken at launch.
        int completedSerie = (int)hash["pCompletedSerie"];

        flyingStar.GetComponentInChildren<Image>().enabled = false;
        flyingStar.GetComponentInChildren<ParticleSystem>().Stop();
        stars[completedSerie].GetComponentInChildren<Image>().sprite = TurnedOnStarSprite;
        ActivateStar(completedSerie);
        turnedOnStars++;

        // Every slot has landed, so the finale starts.
        if (turnedOnStars >= stars.Length)
        {
            StartCoroutine(CompleteAllStars());
        }

        // The image is hidden and emission stopped now; the object itself is removed 2 s later.
        Destroy(flyingStar, 2f);
    }

    private void ActivateStar(int pIndex)
    {
        Transform starLocation = stars[pIndex].transform;

        GameObject starHalo = Instantiate(starHaloPrefab, starLocation, false);
        Destroy(starHalo, 0.5f);

        // Grows to 1.5 over 0.25 s; the next tween starts after a 0.25 s delay and shrinks it
        // back, so the pulse lasts 0.5 s, the halo's lifetime.
        iTween.ScaleTo(stars[pIndex], iTween.Hash("scale", new Vector3(1.5f, 1.5f, 1f), "time", 0.25f, "easeType", iTween.EaseType.easeOutSine));
        iTween.ScaleTo(stars[pIndex], iTween.Hash("scale", new Vector3(1, 1, 1f), "time", 0.25f, "delay", 0.25f, "easeType", iTween.EaseType.easeInSine));
    }

    public void TurnOffStar()
    {
        if (turnedOnStars > 0)
        {
            // Decrements first, so the star that turns off is the last one counted, at index count
            // minus one, and the next star launched flies to that slot.
            --turnedOnStars;
            --completedSerie;
            stars[turnedOnStars].GetComponent<Image>().sprite = TurnedOffStarSprite;
            iTween.ShakeScale(stars[turnedOnStars], new Vector3(0.5f, 0, 0), 1f);

        }
    }

    private IEnumerator CompleteAllStars()
    {
        // The 1 s wait lets the last landing pulse finish first.
        yield return Yielders.Get(1f);
        SoundManager.Instance.PlaySound("sfx/Success", 0.15f);
        for (int i = 0; i < stars.Length; i++)
        {
            FlyStarAway(i);
            // Stars leave 0.1 s apart.
            yield return Yielders.Get(0.10f);
        }
    }

    private void FlyStarAway(int pIndex)
    {
        Transform starLocation = stars[pIndex].transform;

        GameObject starHalo = Instantiate(starHaloPrefab, starLocation, false);
        // Unparented so the halo stays put while the star flies off.
        starHalo.transform.parent = null;
        Destroy(starHalo, 0.5f);

        GameObject startParticle = Instantiate(starParticlesPrefab, starLocation, false);

        // Example: a star at (1000, 500) with offsets -300 and -200 starts at (700, 300); a middle
        // offset of (100, -75) gives (800, 225), and the end is (2450, 300).
        Vector3 start = starLocation.position + new Vector3(Random.Range(-200.5f, -400f), Random.Range(-100f, -300f), 0f);
        Vector3 middle = start + new Vector3(Random.Range(50f, 150f), Random.Range(-50f, -100f), 0f);
        Vector3 end = start + new Vector3(1750f, 0, 0f);
        iTween.ScaleTo(stars[pIndex], iTween.Hash("scale", new Vector3(1.5f, 1.5f, 1.5f), "time", 1.5f, "easeType", iTween.EaseType.easeOutSine));
        // Integer Random.Range gives a speed from 1750 to 2999.
        iTween.MoveTo(stars[pIndex], iTween.Hash("path", new Vector3[] { start, middle, end }, "speed", Random.Range(1750, 3000), "easeType", iTween.EaseType.linear));
    }
}
