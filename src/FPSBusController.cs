/*
 * Runs one playthrough of a first-person bus level. Each frame it updates a progress slider from
 * the spline walker. On curve tiles it keeps the engine stopped until the matching turn input is
 * held. Trigger callbacks react to the colliders the bus meets: tile colliders hand the next curve
 * to the spline walker and switch weather, intersection colliders pick the left or right branch
 * from the turn input and count good choices, pickup colliders open the door and board children,
 * and end colliders run the closing coroutine. Weather coroutines step the windshield material
 * alpha up while an accumulation flag stays true, and down after the bus leaves that weather. The
 * callbacks share currentTile, hasTurned, isBadPin, isEnding and the weather flags, so trigger
 * order matters: an intersection reads the path flags of the tile entered before it.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;



public class FPSBusController : MonoBehaviour
{

    #region Public Members



    // Game Manager Reference

    public FPSBusGameManager gameManager;



    [HideInInspector]

    public float busMaxSpeed = 50f;



    // Overall Progress for Slider

    public float overallProgress = 0.07f;

    // The curve the walker was on when the bar last counted a share.
    BezierCurve progressSpline;



    // Tiles in Path

    [HideInInspector]

    public int pathOneTiles;

    [HideInInspector]

    public int pathTwoTiles;



    // References

    public BusDriving busDrivingRef;

    /// <summary>
    /// Engine whose IsStarted, Progress, StartBus and StopBus gate forward motion; Update reads and
    /// writes it every frame for the turn checks.
    /// </summary>
    public FPSBusEngine engineRef;

    public FPSBusLevelCreator levelCreatorRef;

    /// <summary>
    /// Tile whose trigger was entered last. Update reads its curve flags, intersections read its
    /// path flags and turn tile counts, and EndGame reads its endTileChilds.
    /// </summary>
    public FPSBusTile currentTile;



    // Audio

    public AudioSource kidsNoise;

    public AudioSource brakeSound;

    public AudioSource engineSound;

    public AudioClip doorOpening;



    // Animations

    public Animator busAnimator;

    public GameObject busParent;



    // Animal Crossing

    public bool isAnimalEvent = false;

    /// <summary>
    /// Set together with isAnimalEvent when the bus enters a collider carrying AnimalCrossing; this
    /// class only sets them.
    /// </summary>
    public AnimalCrossing animalXingRef;



    // Spline ref for animal event

    public BezierCurve currentSpline;



    // Weather Effects

    [HideInInspector]

    public bool isSnowing;

    /// <summary>
    /// While true, LetItSnow keeps raising windshield alpha; StopItSnow clears it so that loop
    /// ends.
    /// </summary>
    [HideInInspector]

    public bool isSnowAccumulation = true;

    /// <summary>
    /// Put on the windshield and window renderers when snow starts; IsSnowingMen compares the
    /// windshield's material with it before swapping.
    /// </summary>
    public Material snowMat;

    public GameObject snowBox;

    /// <summary>
    /// The weather coroutines read and step this renderer's alpha and the upper part's alpha; the
    /// upper part's color is copied onto both side windows.
    /// </summary>
    public GameObject dirtyWindshield;

    public GameObject dirtyUpperPartWindshield;

    public GameObject leftWindows;

    public GameObject rightWindows;

    public GameObject snowParticles;

    [HideInInspector]

    public bool isRaining;

    /// <summary>
    /// While true, MakeItRain keeps raising windshield alpha; StopItRain clears it.
    /// </summary>
    [HideInInspector]

    public bool isRainAccumulation = true;

    public Material rainMat;

    public GameObject rainParticles;

    public GameObject raindropsParticles;



    // Ui For Progress Slider

    public Slider progressBar;

    /// <summary>
    /// Divisor for each curve's share of the progress bar in Update; every turn taken at an
    /// intersection adds the current tile's leftTurnAddTiles or rightTurnAddTiles to it.
    /// </summary>
    public int currentPathTiles;



    #endregion



    #region Private Members



    private float progress;

    private float distance;

    private float tileWaypointsProgress;

    private BusWaypoint currentWaypoint;

    private BusWaypoint lastWaypoint;

    private BusWaypoint tempWayPoint;

    private Quaternion startingRotation;

    private Quaternion targetRotation;

    private Vector3 startPosition;

    private bool isEnding;

    /// <summary>
    /// Limits the bad pin and sad sound to one per missed pickup; set after a miss, cleared when a
    /// KidsWave trigger is entered.
    /// </summary>
    private bool isBadPin;

    /// <summary>
    /// Applies an intersection's choice only once. It is set when a turn is taken and cleared when
    /// the bus leaves the switcher collider, since OnTriggerStay would otherwise repeat the choice
    /// every physics step.
    /// </summary>
    private bool hasTurned;

    /// <summary>
    /// Makes the arrow animator bool and the shake start only once per blocked curve instead of
    /// every frame; reset when the turn is made or on a straight tile.
    /// </summary>
    private bool isArrowTuto;

    private float sliderTime;

    private float progBarValue;

    /// <summary>
    /// How many end tile children walk out in EndGame; SetEndGameChildNumber fills it from the
    /// level number.
    /// </summary>
    private int endGameChildNumber;



    #endregion



    /// <summary>
    /// Moves the bus along Bezier curves; Update reads its spline and progress, and the trigger
    /// callbacks rewrite spline, nextSpline and progress.
    /// </summary>
    public SplineWalker splineWalker;



    #region Unity Methods



    /// <summary>
    /// Holds the bus stopped from the first frame; every stop in this class passes StopBus the same
    /// arguments.
    /// </summary>
    private void Awake()

    {

        engineRef.StopBus(0, 0.25f);

    }



    // Use this for initialization

    void Start()

    {

        GoogleAnalyticsSingleton.Instance.LogScreen("Wheels On The Bus FPS");

        // Resets the bar base to the lower clamp used in Update.
        overallProgress = 0.07f;

    }



    // Update is called once per frame

    void Update()

    {

        // A share is added once the walker has moved on from a curve to the next one.
        if (splineWalker.spline != null && splineWalker.spline != progressSpline)
        {
            // The first curve only records progressSpline, so a share is added only when a curve
            // is left for another. With currentPathTiles at 10, each change adds 0.087.
            if (progressSpline != null) overallProgress += 0.87f / currentPathTiles;
            progressSpline = splineWalker.spline;
        }

        // The bar shows the finished shares plus the fraction of the current curve. With 10 path
        // tiles, two curves done and walker progress 0.5, it reads 0.07 + 0.174 + 0.0435 = 0.2875.
        // The clamp keeps it between 0.07 and 0.94, which is the start plus the full 0.87.
        if (progressBar != null)

            progressBar.value = (Mathf.Clamp(overallProgress + ((splineWalker.progress * 0.87f) / currentPathTiles), 0.07f, 0.94f));



        if (currentTile != null)

        {

            // On a right curve, if the right turn is not held while the bus is in the first half
            // of the curve, the engine is stopped, the bus shakes and the right arrow is shown
            // once.
            if (currentTile.isRightCurve)

            {

                if (!busDrivingRef.isTurningRight)

                {

                    if (engineRef.IsStarted)

                    {

                        // Past the halfway point a missing turn no longer stops the bus.
                        if (splineWalker.progress < 0.5f)

                        {

                            engineRef.Progress = 0f;

                            // ShakeScale adds an iTween component to busParent; the restart below
                            // destroys that component to end the shake.
                            iTween.ShakeScale(busParent, new Vector3(0.01f, 0.01f, 0f), 20);



                            if (!isArrowTuto)

                            {

                                busAnimator.SetBool("RightArrow", true);

                                isArrowTuto = true;

                            }

                            engineRef.StopBus(0, 0.25f);

                        }

                    }

                }



                // Whenever the engine is stopped on a right curve, holding right restarts it with
                // Progress reset and clears the arrow and isArrowTuto, so a later block can show
                // the arrow again.
                if (!engineRef.IsStarted)

                {

                    if (busDrivingRef.isTurningRight)

                    {

                        Destroy(busParent.GetComponent<iTween>());

                        busAnimator.SetBool("RightArrow", false);

                        isArrowTuto = false;

                        engineRef.Progress = 0f;

                        engineRef.StartBus();

                    }

                }

            }

            else if (currentTile.isLeftCurve)

            {

                // Left curves mirror the right curve logic with the left turn flag and the
                // LeftArrow bool.
                if (!busDrivingRef.isTurningLeft)

                {

                    if (engineRef.IsStarted)

                    {

                        if (engineRef.IsStarted)

                        {

                            if (splineWalker.progress < 0.5f)

                            {

                                engineRef.Progress = 0f;

                                iTween.ShakeScale(busParent, new Vector3(0.01f, 0.01f, 0f), 20);



                                if (!isArrowTuto)

                                {

                                    busAnimator.SetBool("LeftArrow", true);

                                    isArrowTuto = true;

                                }



                                engineRef.StopBus(0, 0.25f);

                            }

                        }

                    }

                }



                // Whenever the engine is stopped on a left curve, holding left restarts it and
                // clears the left arrow and the shake.
                if (!engineRef.IsStarted)

                {

                    if (busDrivingRef.isTurningLeft)

                    {

                        Destroy(busParent.GetComponent<iTween>());

                        busAnimator.SetBool("LeftArrow", false);

                        isArrowTuto = false;

                        engineRef.Progress = 0f;

                        engineRef.StartBus();

                    }

                }

            }

            else

            {

                // Straight tiles clear both arrows and isArrowTuto, so the next curve can show its
                // arrow.
                busAnimator.SetBool("LeftArrow", false);

                busAnimator.SetBool("RightArrow", false);

                isArrowTuto = false;

            }

        }



    }



    /// <summary>
    /// The checks here run one after another, and only the intersection and tile branches exclude
    /// each other, so one collider can match several of them.
    /// </summary>
    void OnTriggerEnter(Collider other)

    {

        // Entering KidsWave makes the crossing's children wave and rearms the bad pin for the next
        // missed pickup.
        if (other.name == "KidsWave")

        {

            other.gameObject.GetComponentInParent<PedCrossingTileChildManager>().ChildWaves();

            isBadPin = false;

        }



        // Check if event is an animal crossing

        if (other.GetComponent<AnimalCrossing>())

        {

            // GetComponent is called again here; the test above only checked that the component
            // exists.
            animalXingRef = other.GetComponent<AnimalCrossing>();

            isAnimalEvent = true;

        }



        // Check if bezier curve is an intersection

        if (other.GetComponent<IntersectionBezierSwitcher>() && !hasTurned)

        {

            // With a turn already held on entry, the branch curve is queued as nextSpline so the
            // walker moves onto it after the current curve. A turn made once the bus is inside is
            // handled in OnTriggerStay.
            if (busDrivingRef.isTurningLeft)

            {

                if (currentTile.isLeftPathGood)

                {

                    // Good choices are counted and saved only up to 5; further good choices are
                    // only logged.
                    if (AccountManager.Instance.CurrentKid.state.currentKidRightPath < 5)

                    {

                        AccountManager.Instance.CurrentKid.state.currentKidRightPath += 1;

                        SaveKidData();

                    }



                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose right path", string.Empty);

                }

                else

                {

                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose wrong path", string.Empty);

                }



                splineWalker.nextSpline = other.GetComponent<IntersectionBezierSwitcher>().leftSpline;

                // The chosen branch's tiles enlarge the bar's divisor, which shrinks every later
                // share.
                currentPathTiles += currentTile.leftTurnAddTiles;

                hasTurned = true;

                StraightenSteer();

            }

            else if (busDrivingRef.isTurningRight)

            {

                if (currentTile.isRightPathGood)

                {

                    if (AccountManager.Instance.CurrentKid.state.currentKidRightPath < 5)

                    {

                        AccountManager.Instance.CurrentKid.state.currentKidRightPath += 1;

                        SaveKidData();

                    }



                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose right path", string.Empty);

                }

                else

                {

                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose wrong path", string.Empty);

                }



                splineWalker.nextSpline = other.GetComponent<IntersectionBezierSwitcher>().rightSpline;

                currentPathTiles += currentTile.rightTurnAddTiles;

                hasTurned = true;

                StraightenSteer();

            }

            else

            {

                // With no turn held, the bus stops and the walker loses its curve. It stays that
                // way until OnTriggerStay sees a turn and assigns the branch with progress reset.
                engineRef.StopBus(0, 0.25f);

                splineWalker.spline = null;

            }

        }

        //deactivate flag if new tile

        else if (other.GetComponent<FPSBusTile>())

        {

            FPSBusTile temp = other.GetComponent<FPSBusTile>();



            // Hides the tutorial flag if arriving to a tutorial tile

            if (temp.hasEvent)

            {

                // Only for a kid who has not played this mode before, entering an event tile ends
                // the tutorial.
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBusFps)

                    engineRef.CallStopTutorialCoroutine();

            }



            // Check for weather effects on tiles

            if (temp.tileWeather == BusStreetTileWeather.Snowy)

            {

                // isSnowing keeps snow from restarting across consecutive snowy tiles;
                // isSnowAccumulation is set again so LetItSnow keeps running.
                if (!isSnowing)

                {

                    Debug.Log("Start Snow");

                    isSnowing = true;

                    isSnowAccumulation = true;



                    IsSnowingMen();

                }

            }

            else if (temp.tileWeather == BusStreetTileWeather.Stormy)

            {

                // isRaining keeps rain from restarting across consecutive stormy tiles;
                // isRainAccumulation is set again so MakeItRain keeps running.
                if (!isRaining)

                {

                    Debug.Log("Start Rain");

                    isRaining = true;

                    isRainAccumulation = true;



                    ItsRainingMen();

                }

            }



            if (currentTile != null)

            {

                // Snow stops only on a move from a snowy tile to a non-snowy one. Stopping
                // LetItSnow by name works because it was started by name.
                if (currentTile.tileWeather == BusStreetTileWeather.Snowy && temp.tileWeather != BusStreetTileWeather.Snowy)

                {

                    Debug.Log("Stop Snow");

                    StopCoroutine("LetItSnow");

                    StartCoroutine("StopItSnow");

                }

            }



            if (currentTile != null)

            {

                // Rain stops only on a move from a stormy tile to a non-stormy one, using the same
                // by-name pairing.
                if (currentTile.tileWeather == BusStreetTileWeather.Stormy && temp.tileWeather != BusStreetTileWeather.Stormy)

                {

                    Debug.Log("Stop Rain");

                    StopCoroutine("MakeItRain");

                    StartCoroutine("StopItRain");

                }

            }



            // Check for spline connection

            if (splineWalker.spline == null)

            {

                // If the walker has no curve, it takes this tile's curve at once; nextSpline is
                // set below in either case.
                splineWalker.spline = temp.curve;

            }



            splineWalker.nextSpline = temp.curve;



            // currentTile is replaced only after the weather checks, because those compare the
            // previous tile with the new one.
            currentTile = other.GetComponent<FPSBusTile>();



            if (temp.isLeftCurve || temp.isRightCurve)

            {

                // Entering a curve tile while drifting centres the steering.
                if (busDrivingRef.isLeftDrifting || busDrivingRef.isRightDrifting)

                {

                    StraightenSteer();

                }

            }

        }

        // isEnding lets the ending run only once, even if DeadEnd is entered again or DropKids
        // also fires.
        if (other.name == "DeadEnd")

        {

            //disable wheels on the bus game till end event

            if (!isEnding)

            {

                engineRef.StopBus(0, 0.25f);

                engineRef.isStalled = true;

                SaveKidData();



                StartCoroutine("EndGame");



                isEnding = true;

            }



        }



    }



    /// <summary>
    /// Runs every physics step while the bus overlaps a collider, so it catches input that arrives
    /// after the bus is already inside.
    /// </summary>
    void OnTriggerStay(Collider other)

    {
        // If the bus stopped inside an intersection and a turn is now held, the branch curve is
        // assigned directly with progress 0 and the engine restarts; hasTurned stops this from
        // repeating on later steps.
        if (other.GetComponent<IntersectionBezierSwitcher>() && !hasTurned)

        {

            if (busDrivingRef.isTurningLeft)

            {

                if (currentTile.isLeftPathGood)

                {

                    if (AccountManager.Instance.CurrentKid.state.currentKidRightPath < 5)

                    {

                        AccountManager.Instance.CurrentKid.state.currentKidRightPath += 1;

                        SaveKidData();

                    }



                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose right path", string.Empty);

                }

                else

                {

                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose wrong path", string.Empty);

                }



                splineWalker.spline = other.GetComponent<IntersectionBezierSwitcher>().leftSpline;

                currentPathTiles += currentTile.leftTurnAddTiles;

                Debug.Log(splineWalker.progress + " progress");

                splineWalker.progress = 0f;

                engineRef.StartBus();

                hasTurned = true;

            }

            else if (busDrivingRef.isTurningRight)

            {

                if (currentTile.isRightPathGood)

                {

                    if (AccountManager.Instance.CurrentKid.state.currentKidRightPath < 5)

                    {

                        AccountManager.Instance.CurrentKid.state.currentKidRightPath += 1;

                        SaveKidData();

                    }



                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose right path", string.Empty);

                }

                else

                {

                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Chose wrong path", string.Empty);

                }



                splineWalker.spline = other.GetComponent<IntersectionBezierSwitcher>().rightSpline;

                currentPathTiles += currentTile.rightTurnAddTiles;

                Debug.Log(splineWalker.progress + " progress");

                splineWalker.progress = 0f;

                engineRef.StartBus();

                hasTurned = true;

            }

        }



        // Wave trigger

        if (other.name == "PickUpKidTrigger")

        {

            // Boarding starts only when the engine is stopped and the walker speed is under 0.1,
            // that is, once the bus is at rest inside the pickup zone.
            if (!engineRef.IsStarted)

            {

                if (engineRef.splineWalker.speed < 0.1f)

                {

                    busAnimator.SetBool("LeftArrow", false);

                    busAnimator.SetBool("RightArrow", false);

                    busAnimator.SetTrigger("OpenDoor");



                    // The crossing manager gets this controller and the child engine before
                    // MoveChildIntoBus is called.
                    other.gameObject.GetComponentInParent<PedCrossingTileChildManager>().busControllerRef = this;

                    other.gameObject.GetComponentInParent<PedCrossingTileChildManager>().busRef = this.gameObject.GetComponentInChildren<FPSBusEngine>();

                    SoundManager.Instance.PlaySound(doorOpening);

                    engineRef.isStalled = true;

                    other.gameObject.GetComponentInParent<PedCrossingTileChildManager>().MoveChildIntoBus();

                    // Deactivating the trigger object stops boarding from running again on later
                    // physics steps.
                    other.gameObject.SetActive(false);



                    StartCoroutine(PlayFadingKidNoise());

                    GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Picked up kids", string.Empty);

                }

            }

        }

        // Unlike DeadEnd, this requires the engine to be stopped, so the ending starts only once
        // the bus halts in the zone; isEnding keeps it to one run.
        if (other.name == "DropKids")

        {

            //disable wheels on the bus game till end event



            if (!isEnding && !engineRef.IsStarted)

            {

                engineRef.StopBus(0, 0.25f);

                engineRef.isStalled = true;

                SaveKidData();



                StartCoroutine("EndGame");



                isEnding = true;

            }



        }

    }



    /// <summary>
    /// Clears both drift flags and driftProgress, and marks the steering straight but not done,
    /// before BusDriving straightens it from that reset state.
    /// </summary>
    private void StraightenSteer()

    {

        busDrivingRef.isLeftDrifting = false;

        busDrivingRef.isRightDrifting = false;

        busDrivingRef.driftProgress = 0f;

        busDrivingRef.isStraight = true;

        busDrivingRef.doneStraightening = false;

        busDrivingRef.StraightenSteering();

    }



    void OnTriggerExit(Collider other)

    {

        // Only in a kid's first play, leaving a pickup or traffic light trigger releases the
        // engine's wait for a kid.
        if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBusFps)

        {

            if (other.name == "PickUpKidTrigger" || other.GetComponent<TrafficLightTrigger>())

            {

                if (engineRef.IsWaitingForKid)

                {

                    engineRef.IsWaitingForKid = false;

                }

            }

        }

        if (other.name == "PickUpKidTrigger")

        {

            // Leaving a pickup zone while the engine runs and its children are not on board counts
            // as a miss. It gives one sad sound, one bad pin and one analytics event until a
            // KidsWave trigger clears isBadPin.
            if (!other.gameObject.GetComponentInParent<PedCrossingTileChildManager>().areChildPickedUp)

            {

                if (engineRef.IsStarted)

                {

                    if (isBadPin == false)

                    {

                        SoundManager.Instance.PlaySound("sfx/SFX_Avatar_Sad_Boy_05");

                        ProgressBarManager.Instance.InstantiateBadPin();

                        isBadPin = true;

                        GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Did not picked up kids", string.Empty);

                    }

                }

            }

        }

        if (other.GetComponent<IntersectionBezierSwitcher>())

        {

            // Leaving the switcher rearms hasTurned for the next intersection.
            hasTurned = false;

        }

    }



    /// <summary>
    /// Starts at volume 1 and lowers it by 0.05 every 0.15 seconds until it is no longer above
    /// 0.05, which takes about 3 seconds, then stops the source.
    /// </summary>
    IEnumerator PlayFadingKidNoise()

    {

        kidsNoise.Play();

        kidsNoise.volume = 1f;

        while (kidsNoise.volume > 0.05f)

        {

            kidsNoise.volume -= .05f;

            yield return Yielders.Get(0.15f);

        }

        kidsNoise.Stop();

    }



    /// <summary>
    /// Waits 1.5 s, opens the door, waits 1 s, walks out endGameChildNumber children, waits 3.5 s,
    /// then hides every end tile child and hands off to gameManager.EndGame.
    /// </summary>
    IEnumerator EndGame()

    {

        yield return Yielders.Get(1.5f);

        busAnimator.SetBool("LeftArrow", false);

        busAnimator.SetBool("RightArrow", false);

        busAnimator.SetTrigger("OpenDoor");

        SoundManager.Instance.PlaySound(doorOpening);

        yield return Yielders.Get(1f);

        SetEndGameChildNumber();

        for (int i = 0; i < endGameChildNumber; i++)

        {

            // Indexes up to endGameChildNumber minus one, so currentTile must hold at least that
            // many endTileChilds.
            currentTile.endTileChilds[i].SetActive(true);

            currentTile.endTileChilds[i].GetComponentInChildren<Animator>().SetTrigger("StartWalking");

        }

        SoundManager.Instance.PlaySound("sfx/Yeah");

        yield return Yielders.Get(3.5f);

        for (int i = 0; i < currentTile.endTileChilds.Count; i++)

        {

            currentTile.endTileChilds[i].SetActive(false);

        }

        // Stops the AudioSource on this object before the game manager takes over.
        GetComponent<AudioSource>().Stop();

        gameManager.EndGame();

    }



    /// <summary>
    /// Rain particles are turned on every call; the materials are swapped and MakeItRain started
    /// only when the windshield's material differs from rainMat.
    /// </summary>
    private void ItsRainingMen()

    {

        rainParticles.SetActive(true);

        raindropsParticles.SetActive(true);



        if (dirtyWindshield.GetComponent<MeshRenderer>().material != rainMat)

        {

            dirtyWindshield.GetComponent<MeshRenderer>().material = rainMat;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material = rainMat;

            rightWindows.GetComponent<MeshRenderer>().material = rainMat;

            leftWindows.GetComponent<MeshRenderer>().material = rainMat;

            StartCoroutine("MakeItRain");

        }

    }



    /// <summary>
    /// Raises each alpha by 0.005 every 0.075 s while it is below 0.6. From 0 that takes about 120
    /// steps, roughly 9 seconds. The loop ends once isRainAccumulation turns false.
    /// </summary>
    IEnumerator MakeItRain()

    {

        yield return Yielders.Get(0);



        while (isRainAccumulation)

        {

            Color windshieldAlpha = dirtyWindshield.GetComponent<MeshRenderer>().material.color;

            Color upperWindshieldAlpha = dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color;



            // The check comes before the add, so alpha can settle up to 0.005 above 0.6.
            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a < .6f)

            {

                upperWindshieldAlpha.a += 0.005f;

            }



            if (dirtyWindshield.GetComponent<MeshRenderer>().material.color.a < .6f)

            {

                windshieldAlpha.a += 0.005f;

            }



            dirtyWindshield.GetComponent<MeshRenderer>().material.color = windshieldAlpha;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            rightWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            leftWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;



            yield return Yielders.Get(0.075f);

        }

    }



    /// <summary>
    /// Unlike rain, the snow particles are turned on only inside the material check.
    /// </summary>
    private void IsSnowingMen()

    {

        if (dirtyWindshield.GetComponent<MeshRenderer>().material != snowMat)

        {

            snowParticles.SetActive(true);

            

            dirtyWindshield.GetComponent<MeshRenderer>().material = snowMat;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material = snowMat;

            rightWindows.GetComponent<MeshRenderer>().material = snowMat;

            leftWindows.GetComponent<MeshRenderer>().material = snowMat;

            StartCoroutine("LetItSnow");

        }

    }



    /// <summary>
    /// Same rate and cap as MakeItRain, but with no wait before the first step.
    /// </summary>
    IEnumerator LetItSnow()

    {

        while (isSnowAccumulation)

        {



            Color windshieldAlpha = dirtyWindshield.GetComponent<MeshRenderer>().material.color;

            Color upperWindshieldAlpha = dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color;



            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a < .6f)

            {

                upperWindshieldAlpha.a += 0.005f;

            }



            if (dirtyWindshield.GetComponent<MeshRenderer>().material.color.a < .6f)

            {

                windshieldAlpha.a += 0.005f;

            }



            dirtyWindshield.GetComponent<MeshRenderer>().material.color = windshieldAlpha;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            rightWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            leftWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;



            yield return Yielders.Get(0.075f);

        }

    }



    /// <summary>
    /// Clears isSnowAccumulation first so LetItSnow's loop exits, then lowers alpha by 0.01 every
    /// 0.05 s. From 0.6 that is about 60 steps, or 3 seconds.
    /// </summary>
    IEnumerator StopItSnow()

    {

        isSnowAccumulation = false;

        snowParticles.SetActive(false);

        while (isSnowing)

        {



            Color windshieldAlpha = dirtyWindshield.GetComponent<MeshRenderer>().material.color;

            Color upperWindshieldAlpha = dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color;



            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a > 0)

            {

                upperWindshieldAlpha.a -= 0.01f;

            }



            if (dirtyWindshield.GetComponent<MeshRenderer>().material.color.a > 0)

            {

                windshieldAlpha.a -= 0.01f;

            }



            dirtyWindshield.GetComponent<MeshRenderer>().material.color = windshieldAlpha;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            rightWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            leftWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;



            

            yield return Yielders.Get(0.05f);

            // Checked after the wait; clearing isSnowing ends the loop and lets a later snowy tile
            // start snow again.
            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a < 0.01f)

            {

                isSnowing = false;

            }

        }

    }



    /// <summary>
    /// Mirrors StopItSnow for rain: it turns both rain particle objects off, ends MakeItRain's
    /// loop, and clears isRaining once the upper alpha drops under 0.01.
    /// </summary>
    IEnumerator StopItRain()

    {

        rainParticles.SetActive(false);

        isRainAccumulation = false;

        raindropsParticles.SetActive(false);

        while (isRaining)

        {



            Color windshieldAlpha = dirtyWindshield.GetComponent<MeshRenderer>().material.color;

            Color upperWindshieldAlpha = dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color;



            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a > 0)

            {

                upperWindshieldAlpha.a -= 0.01f;

            }



            if (dirtyWindshield.GetComponent<MeshRenderer>().material.color.a > 0)

            {

                windshieldAlpha.a -= 0.01f;

            }



            dirtyWindshield.GetComponent<MeshRenderer>().material.color = windshieldAlpha;

            dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            rightWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;

            leftWindows.GetComponent<MeshRenderer>().material.color = upperWindshieldAlpha;



            

            yield return Yielders.Get(0.05f);

            if (dirtyUpperPartWindshield.GetComponent<MeshRenderer>().material.color.a < 0.01f)

            {

                isRaining = false;

            }

        }

    }



    /// <summary>
    /// Maps the level to a child count: 5 or below gives 3, 6 to 10 gives 4, 11 to 15 gives 5 and
    /// 16 to 20 gives 6; level 12 gives 5. Above 20 nothing is assigned, so the field keeps its
    /// earlier value.
    /// </summary>
    private void SetEndGameChildNumber()

    {

        int levelNumber = ClassroomAvatarSave.Instance.levelToLoad;

        if (levelNumber <= 5)

        {

            endGameChildNumber = 3;

        }

        else if (levelNumber > 5 && levelNumber <= 10)

        {

            endGameChildNumber = 4;

        }

        else if (levelNumber > 10 && levelNumber <= 15)

        {

            endGameChildNumber = 5;

        }

        else if (levelNumber > 15 && levelNumber <= 20)

        {

            endGameChildNumber = 6;

        }

    }



    /// <summary>
    /// Flags the current kid's state for update, saves the user data and starts a request chain
    /// with fetch. It runs on each counted good choice and when the ending starts.
    /// </summary>
    private void SaveKidData()

    {

        AccountManager.Instance.forceUserUpdate = true;

        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;

        AccountManager.Instance.SaveUserData();

        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);

    }



    #endregion



}
