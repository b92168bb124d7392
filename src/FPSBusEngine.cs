/*
 * Drives the bus's speedometer needle, spline speed and engine pitch from the start, stop and
 * boost controls. StartBus and StopBus each cancel every repeating invoke and then install their
 * own ticker: IncreaseSpeed every 0.5 s, or a decrease every 0.2 or 0.25 s. Whichever control was
 * pressed last decides the ticker. FixedUpdate only reads the shared flags and lerp progress
 * values to turn the needle between the rest, max and boost marker rotations, while the tickers
 * and coroutines change speed and pitch. A first-time player gets a tutorial hand that taps the
 * start button until StartBus or StopBus clears the waiting flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FPSBusEngine : MonoBehaviour
{
    public bool isStarter;
    public bool isOver;
    /// <summary>
    /// While isStalled is true, StartBus does not start the engine and only reacts to an animal
    /// event.
    /// </summary>
    public bool isStalled;
    /// <summary>
    /// canBoost is cleared for the whole of a Boost run; FixedUpdate uses it, with isBoosting
    /// false, to spot the return sweep after a boost.
    /// </summary>
    public bool canBoost = true;

    public FPSBusController busRef;
    public GameObject startButton;
    public GameObject stopButton;
    public GameObject needle;
    public GameObject needleMaxAngle;
    public GameObject needleBOOST;
    public GameObject tutorialHand;
    public SplineWalker splineWalker;

    private float engineVolume;
    /// <summary>
    /// Rest rotation of the needle, captured once in Start; StopBus always sweeps back to it.
    /// </summary>
    private Quaternion needleStartAngle;
    private bool isAccelerating;
    private bool isBreaking;
    private bool isStarted;
    private bool isBoosting;
    private bool isWaitingForPlayerReaction;
    private bool isBreakingFromBoost;
    private bool isRetroBoost;
    private Quaternion targetDir;
    private Quaternion targetBoost;
    /// <summary>
    /// startPos and targetDir are the endpoints of the current accelerate or brake sweep. StartBus
    /// and StopBus overwrite them from the needle's present rotation, so a sweep resumes from
    /// wherever the needle is.
    /// </summary>
    private Quaternion startPos;
    private Quaternion currentNeedleAngle;
    /// <summary>
    /// progress drives the startPos to targetDir lerp and boostProgress drives the boost lerps.
    /// Both are clamped to 0..1 where used, so growing past 1 just holds the needle at the target.
    /// </summary>
    private float progress;
    private float boostProgress;
    private Vector3 tutorialHandOffSet = new Vector3(0.15f, -2f, 0f);
    private int busTopSpeed = 25;

    #region Properties

    public bool IsStarted
    {
        get { return isStarted; }
        set { isStarted = value; }
    }

    public float Progress
    {
        get { return progress; }
        set { progress = value; }
    }

    public bool IsWaitingForKid
    {
        get { return isWaitingForPlayerReaction; }
        set { isWaitingForPlayerReaction = value; }
    }

    #endregion // Properties

    // Start is called before the first frame update
    void Start()
    {
        // The tutorial runs only for a player who has never played this mode. The flag is set
        // first so the tutorial's tap loop keeps running.
        if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBusFps)
        {
            isWaitingForPlayerReaction = true;
            StartCoroutine(StartEngineTutorial());
        }

        // The needle and marker objects' local rotations are read once here, so the markers must
        // already be posed in the scene.
        needleStartAngle = needle.transform.localRotation;
        startPos = needle.transform.localRotation;
        targetDir = needleMaxAngle.transform.localRotation;
        targetBoost = needleBOOST.transform.localRotation;

        // The starting pitch of 0.7 sits between the 0.6 braking floor and the 0.8 cruise ceiling
        // used in ManageEnginePitch.
        busRef.GetComponent<AudioSource>().pitch = 0.7f;
    }

    void FixedUpdate()
    {
        if (isAccelerating && !isBreaking)
        {
            // Dividing by the sweep angle keeps the rate constant in degrees. With a 100° sweep,
            // progress gains 0.5 per second, so the needle turns 50°/s and arrives in 2 s.
            progress += Time.deltaTime * 50 / Quaternion.Angle(startPos, targetDir);
            needle.transform.localRotation = Quaternion.Lerp(startPos, targetDir, Mathf.Clamp01(progress));
        }

        if (isBoosting && !isBreakingFromBoost)
        {
            // The boost sweep runs from the max marker to the boost marker at 75°/s.
            boostProgress += Time.deltaTime * 75 / Quaternion.Angle(targetDir, targetBoost);
            needle.transform.localRotation = Quaternion.Lerp(targetDir, targetBoost, Mathf.Clamp01(boostProgress));
        }

        if (isBreakingFromBoost && isBreaking)
        {
            Debug.Log("BrakingFromBoost");
            // Stopping during a boost sweeps back to rest faster than a plain brake, at 120°/s.
            progress += Time.deltaTime * 120 / Quaternion.Angle(startPos, targetDir);
            needle.transform.localRotation = Quaternion.Lerp(startPos, targetDir, Mathf.Clamp01(progress));
        }

        if (!canBoost && !isBoosting && !isBreakingFromBoost)
        {
            // This is the boost return phase: boostProgress was reset to 0 in Boost, so the needle
            // goes from the boost marker back to the max marker at 50°/s.
            boostProgress += Time.deltaTime * 50 / Quaternion.Angle(targetBoost, targetDir);
            needle.transform.localRotation = Quaternion.Lerp(targetBoost, targetDir, Mathf.Clamp01(boostProgress));
        }

        if (isBreaking && !isAccelerating && !isBoosting && !isBreakingFromBoost)
        {
            // Plain braking from the current angle to rest, at 100°/s.
            progress += Time.deltaTime * 100 / Quaternion.Angle(startPos, targetDir);
            needle.transform.localRotation = Quaternion.Lerp(startPos, targetDir, Mathf.Clamp01(progress));
        }
    }

    public void StartBus()
    {
        if (!isStalled)
        {
            // Any start press ends the tutorial's tap loop.
            if (isWaitingForPlayerReaction)
            {
                isWaitingForPlayerReaction = false;
            }

            startButton.GetComponent<BusStarter>().AnimateButton();
            // The sweep starts from the needle's current angle toward the max marker, with
            // progress reset so the lerp begins there.
            startPos = needle.transform.localRotation;
            targetDir = needleMaxAngle.transform.localRotation;

            progress = 0;

            // Cancels any decrease ticker left by StopBus before the speed ticker starts. Its
            // first tick runs at once.
            CancelInvoke();

            InvokeRepeating("IncreaseSpeed", 0f, 0.5f);

            busRef.GetComponent<AudioSource>().Play();

            isStarted = true;
            isBreaking = false;
            isBreakingFromBoost = false;
            isAccelerating = true;
        }
        else if (isStalled && busRef.isAnimalEvent)
        {
            // A stall during an animal event makes the animals panic, clears the event so this
            // runs only once, and plays the engine-drowning lurch. A stall with no event makes the
            // button do nothing.
            busRef.animalXingRef.AnimalsPanic();
            busRef.isAnimalEvent = false;
            StartCoroutine(DrownEngine());
        }
    }

    /// <summary>
    /// startTime delays the first decrease tick. repeatTime only sets the interval for a normal
    /// stop; a stop during a boost or its slow-down always ticks every 0.2 s.
    /// </summary>
    public void StopBus(float startTime = 0, float repeatTime = 0.25f)
    {
        if (isWaitingForPlayerReaction)
        {
            isWaitingForPlayerReaction = false;
        }

        currentNeedleAngle = needle.transform.localRotation;

        stopButton.GetComponent<BusStarter>().AnimateButton();
        // The needle sweeps from its present angle back to the rest rotation.
        startPos = needle.transform.localRotation;
        targetDir = needleStartAngle;

        progress = 0;

        CancelInvoke();

        // isRetroBoost covers the slow-down after a boost, so stopping then also counts as
        // stopping from a boost.
        if (isBoosting || isRetroBoost)
        {
            isBreakingFromBoost = true;
            SoundManager.Instance.PlaySound("WheelsOnTheBusFPSAudio/BUS_tourne");

            CancelInvoke();

            InvokeRepeating("DecreaseSpeedWhileBoost", startTime, 0.2f);
        }
        else
        {
            isBreakingFromBoost = false;

            InvokeRepeating("DecreaseSpeed", startTime, repeatTime);
        }



        // The brake sound plays only if the bus had been started, so pressing stop with the engine
        // off is silent.
        if (isStarted)
        {
            busRef.brakeSound.loop = false;
            busRef.brakeSound.Play();
        }

        isStarted = false;
        isAccelerating = false;
        // isBreaking switches FixedUpdate to a braking branch and steers the next
        // ManageEnginePitch run toward the 0.6 floor.
        isBreaking = true;
    }

    public void CallBoost()
    {
        StartCoroutine(Boost());
    }

    /// <summary>
    /// Each tick restarts the pitch coroutine by name, which stops the previous run, so only one
    /// pitch ramp runs at a time. From a standstill, ticks at 0, 0.5, 1.0, 1.5 and 2.0 s raise the
    /// speed from 0 to 2.5.
    /// </summary>
    public void IncreaseSpeed()
    {
        StopCoroutine("ManageEnginePitch");
        StartCoroutine("ManageEnginePitch");

        // If the speed is below 2.5 but isAccelerating is false, the tick does nothing and the
        // ticker keeps running.
        if (splineWalker.speed < 2.5f && isAccelerating)
        {
            splineWalker.speed += 0.5f;
        }
        else if (splineWalker.speed >= 2.5f && progress >= 1f)
        {
            isAccelerating = false;
            progress = 0;
            CancelInvoke();
        }
    }

    public void DecreaseSpeed()
    {
        StopCoroutine("ManageEnginePitch");
        StartCoroutine("ManageEnginePitch");

        // Takes off 0.5 per tick; the repeat ends once the spline speed is at or below zero, and
        // any negative spline speed is clamped to zero then.
        if (splineWalker.speed > 0 && !isAccelerating)
        {
            splineWalker.speed -= 0.5f;
        }
        else if (splineWalker.speed <= 0)
        {
            if (splineWalker.speed < 0)
            {
                splineWalker.speed = 0;
            }
            // Clearing isBreaking ends the FixedUpdate braking branches, and resetting progress
            // readies the next sweep.
            isBreaking = false;
            progress = 0;
            CancelInvoke();
        }
    }

    /// <summary>
    /// Takes the same 0.5-per-tick steps and zero clamp as DecreaseSpeed. StopBus schedules it
    /// every 0.2 s when stopping from a boost or its slow-down.
    /// </summary>
    public void DecreaseSpeedWhileBoost()
    {
        StopCoroutine("ManageEnginePitch");
        StartCoroutine("ManageEnginePitch");

        if (splineWalker.speed > 0 && !isAccelerating)
        {
            splineWalker.speed -= 0.5f;
        }
        else if (splineWalker.speed <= 0)
        {
            if (splineWalker.speed < 0)
            {
                splineWalker.speed = 0;
            }
            isBreaking = false;
            progress = 0;
            CancelInvoke();
        }
    }

    public void CallStopTutorialCoroutine()
    {
        // The flag is set before the coroutine starts so its tap loop runs until StopBus clears
        // it.
        isWaitingForPlayerReaction = true;
        StartCoroutine(StopEngineTutorial());
    }

    /// <summary>
    /// Does nothing below the cruise speed of 2.5. The speed climbs 0.5 every 0.01 s, so from 2.5
    /// it takes 6 steps to reach 5.5, then holds for 0.5 s. The slow-down drops 0.25 every 0.1 s,
    /// so 5.5 to 2.5 takes 12 steps, about 1.2 s, before canBoost is set again.
    /// </summary>
    IEnumerator Boost()
    {
        if (splineWalker.speed >= 2.5f)
        {
            isBoosting = true;
            canBoost = false;
            bool currentBoost = true;

            StopCoroutine("ManageEnginePitch");
            StartCoroutine("ManageEnginePitch");

            while (currentBoost)
            {
                splineWalker.speed += 0.5f;
                yield return Yielders.Get(0.01f);
                if (splineWalker.speed >= 5.5f)
                {
                    currentBoost = false;
                }
            }

            yield return Yielders.Get(.5f);

            // Reset so that FixedUpdate's return sweep starts from the boost marker.
            boostProgress = 0;
            isBoosting = false;
            isRetroBoost = true;

            StopCoroutine("ManageEnginePitch");
            StartCoroutine("ManageEnginePitch");

            while (splineWalker.speed > 2.5f)
            {
                splineWalker.speed -= 0.25f;
                yield return Yielders.Get(0.1f);
            }

            boostProgress = 0;
            isRetroBoost = false;
            canBoost = true;
        }
    }

    /// <summary>
    /// Moves the hand to the start button over 2.5 s and waits just past that before tapping, so
    /// the tap never starts mid-move. Once the flag clears, the hand returns to where it started.
    /// </summary>
    private IEnumerator StartEngineTutorial()
    {
        Vector3 handStartPosition = tutorialHand.transform.localPosition;
        iTween.MoveTo(tutorialHand, iTween.Hash("position", startButton.transform.localPosition + tutorialHandOffSet, "time", 2.5f, "islocal", true));
        yield return Yielders.Get(2.51f);

        while (isWaitingForPlayerReaction)
        {
            tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
            yield return Yielders.Get(1f);
        }
        iTween.MoveTo(tutorialHand, iTween.Hash("position", handStartPosition, "time", 2.5f, "islocal", true));
    }

    /// <summary>
    /// Works like the start tutorial but targets the stop button, with a 0.15 s move in and a 0.5 s
    /// return.
    /// </summary>
    private IEnumerator StopEngineTutorial()
    {
        Vector3 handStartPosition = tutorialHand.transform.localPosition;
        iTween.MoveTo(tutorialHand, iTween.Hash("position", (stopButton.transform.localPosition + tutorialHandOffSet), "time", .15f, "islocal", true));
        yield return Yielders.Get(.151f);

        while (isWaitingForPlayerReaction)
        {
            tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
            yield return Yielders.Get(1f);
        }

        iTween.MoveTo(tutorialHand, iTween.Hash("position", handStartPosition, "time", .5f, "islocal", true));
    }

    /// <summary>
    /// Each flag is checked once on entry, in order, and each loop runs until the pitch passes its
    /// bound whatever the flags do later, so callers restart the coroutine to pick up new flags.
    /// Accelerating from 0.7 in 0.0075 steps every 0.2 s passes 0.8 after 14 steps, near 0.805, in
    /// about 2.8 s.
    /// </summary>
    IEnumerator ManageEnginePitch()
    {
        if (isAccelerating)
        {
            while (busRef.GetComponent<AudioSource>().pitch < .8f)
            {
                busRef.GetComponent<AudioSource>().pitch += 0.0075f;
                yield return Yielders.Get(.2f);
            }
        }
        if (isBreaking)
        {
            while (busRef.GetComponent<AudioSource>().pitch > 0.6)
            {
                busRef.GetComponent<AudioSource>().pitch -= 0.015f;
                yield return Yielders.Get(.1f);
            }
        }
        if (isBoosting)
        {
            while (busRef.GetComponent<AudioSource>().pitch < 1f)
            {
                busRef.GetComponent<AudioSource>().pitch += 0.015f;
                yield return Yielders.Get(.1f);
            }
        }
        if (isRetroBoost)
        {
            while (busRef.GetComponent<AudioSource>().pitch > .8f)
            {
                busRef.GetComponent<AudioSource>().pitch -= 0.015f;
                yield return Yielders.Get(.1f);
            }
        }
    }

    /// <summary>
    /// Jerks the bus forward, then back, for a moment, stops it, and shakes the bus parent's scale
    /// for 0.35 s.
    /// </summary>
    IEnumerator DrownEngine()
    {
        splineWalker.speed = 2.5f;
        yield return Yielders.Get(0.15f);
        splineWalker.speed = -2.5f;
        yield return Yielders.Get(0.05f);
        splineWalker.speed = 0f;

        GameObject bus = busRef.busParent;
        iTween.ShakeScale(bus, new Vector3(.01f, .01f, 0), .35f);
        yield return Yielders.Get(0.35f);
    }
}
