/*
 * Picks one animal group at start, shows it with the fence hidden, and later walks, speeds up or
 * panics that group. ActivateRandomAnimal fills animalsToAnimate with the chosen group's children,
 * and every later method loops over that list, so it has to run first, which Start does.
 * CallMoveAnimals runs a two-second crossing that loops a chicken or rabbit clip chosen by index
 * and keeps areAnimalsCrossing true for that time. It then spawns coins, raises the kid's
 * traffic-light progression up to 10 and saves it. AnimalsPanic acts only when index 0 was picked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimalCrossing : MonoBehaviour
{
    public bool areAnimalsCrossing;
    public GameObject[] animals;
    public GameObject fence;
    public Transform[] animalsDestinations;
    public FPSBusEngine busRef;
    public AudioClip rabbitNoise;
    public AudioClip chickenNoise;

    /// <summary>
    /// Stays -1 until ActivateRandomAnimal runs, then indexes animals; 0 selects the chicken clip
    /// and the panic branch, 1 the rabbit clip.
    /// </summary>
    int randomAnimal = -1;

    /// <summary>
    /// Filled by ActivateRandomAnimal and read by the walk, honk and panic loops.
    /// </summary>
    List<GameObject> animalsToAnimate = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        ActivateRandomAnimal();
    }

    void Update()
    {
    }

    public void ActivateRandomAnimal()
    {
        fence.SetActive(false);
        // The integer Random.Range excludes its upper bound, so with three animals this gives 0, 1
        // or 2.
        randomAnimal = Random.Range(0, animals.Length);
        animals[randomAnimal].gameObject.SetActive(true);
        foreach(Transform childTransform in animals[randomAnimal].transform.GetChildren())
        {
            animalsToAnimate.Add(childTransform.gameObject);
        }
    }

    public void AnimalsPanic()
    {
        if (randomAnimal == 0)
        {
            // The event and sound go once for the group; each animal then panics.
            GoogleAnalyticsSingleton.Instance.LogEvent("Bus Fps", "Tried to run over animals", string.Empty);
            SoundManager.Instance.PlaySound("SFXAudio/poule-panique", 0.35f);
            GetComponent<AudioSource>().Stop();
            for (int i = 0; i < animalsToAnimate.Count; i++)
            {
                animalsToAnimate[i].GetComponent<Animator>().SetTrigger("Panic");
                // Each animal's first child object is switched on when it panics.
                animalsToAnimate[i].transform.GetChild(0).gameObject.SetActive(true);
            }
        }

    }

    public void CallMoveAnimals()
    {
        StartCoroutine("MoveAnimals");
    }

    public void RaiseAnimalSpeed()
    {
        GoogleAnalyticsSingleton.Instance.LogEvent("Bus FPS", "Honked at animals", string.Empty);
        for (int i = 0; i < animalsToAnimate.Count; i++)
        {
            // 2 is double the walking speed of 1 set in MoveAnimals.
            animalsToAnimate[i].GetComponent<SplineWalker>().speed = 2f;
        }
    }

    IEnumerator MoveAnimals()
    {
        areAnimalsCrossing = true;
        if (randomAnimal == 0)
        {
            GetComponent<AudioSource>().clip = chickenNoise;
            GetComponent<AudioSource>().loop = true;
            GetComponent<AudioSource>().Play();
        }
        else if (randomAnimal == 1)
        {
            GetComponent<AudioSource>().clip = rabbitNoise;
            GetComponent<AudioSource>().loop = true;
            GetComponent<AudioSource>().Play();
        }

        for (int i = 0; i < animalsToAnimate.Count; i++)
        {
            animalsToAnimate[i].GetComponent<Animator>().SetTrigger("Walk");
            animalsToAnimate[i].GetComponent<SplineWalker>().speed = 1f;
        }


        // areAnimalsCrossing reads true only during this two-second wait.
        yield return Yielders.Get(2f);
        areAnimalsCrossing = false;

        ProgressBarManager.Instance.InstantiateCoins();

        // Update progress

        if(AccountManager.Instance.CurrentKid.state.currentKidTraficLightsProgression < 10)
        {
            // increment
            AccountManager.Instance.CurrentKid.state.currentKidTraficLightsProgression++;
            // Saves only when the counter moved; once it is 10, nothing changes and nothing is
            // saved.
            SaveData();
        }

        GoogleAnalyticsSingleton.Instance.LogEvent("Bus FPS", "Animal Crossing", string.Empty);
    }

    void SaveData()
    {
        // Flags the kid's state for update before saving locally, then asks RequestManager to
        // chain and fetch.
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}
