// The host's part for the nursery rhymes: the "WheelsOnTheBus" and Head and Shoulders scenes as
// their scene files would build them (objects, fields, each verse's events wired to its actions),
// placeholder sung clips, and what the GameManager's animation clips do at their events.
using System;
using System.Collections.Generic;
using System.Linq;
using NurseryRhymes;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds either song's scene in code and keeps references to the objects that the tests inspect,
/// tap or wait on.
/// </summary>
class NurseryScene
{
    /// <summary>
    /// Clip is the length in seconds of each placeholder sung clip, and SongClips times its events
    /// from it: loop at 3 s, action at 3.5 s, outro at 6 s. Dt is the frame step that Tap and
    /// RunUntil use.
    /// </summary>
    public const float Clip = 3f, Dt = 0.05f;
    public NurseryRhymesManager manager;
    public NurseryLyricsTimeStamps lyrics;
    public TMP_Text text;
    public WheelsOnTheBusUIProgression stars;
    public Button languageButton;
    /// <summary>
    /// Wheels fills bus and hand, while HeadNShoulders fills lightCam and scannerCam; each builder
    /// leaves the other song's fields null.
    /// </summary>
    public GameObject bus, hand, lightCam, scannerCam;
    public Collider2D hull, tree;
    public Transform steeringWheel;
    public BusWipers wipers;
    public BusStop stop;
    public BusHorn horn;
    public LightScene lightRoom;
    public ScannerScene scanner;
    /// <summary>What the kid taps, in order, to complete each verse.</summary>
    public List<Collider2D>[] taps = Enumerable.Range(0, 6).Select(_ => new List<Collider2D>()).ToArray();
    static readonly string[] kidSkins = { "GenericBoy1", "GenericBoy2", "GenericGirl1", "GenericGirl2" };

    /// <summary>
    /// The current verse is the SceneIndex integer on the GameManager's Animator.
    /// </summary>
    public int Verse { get { return manager.GetComponent<Animator>().GetInteger("SceneIndex"); } }

    static GameObject Go(string name, Component parent = null, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        // A null parent puts the object at the scene root. Passing false keeps the next line's
        // position relative to the parent.
        go.transform.SetParent(parent ? parent.transform : null, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Component parent = null, float x = 0, float y = 0) where T : Component
    {
        return Go(name, parent, x, y).AddComponent<T>();
    }

    /// <summary>
    /// Tagged MainCamera so Camera.main can return it, as Tap and the tests use. At z -10 and
    /// orthographic, it sees the objects placed at z 0.
    /// </summary>
    static GameObject Cam(string name, Component parent)
    {
        Camera cam = Add<Camera>(name, parent);
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cam.orthographic = true;
        return cam.gameObject;
    }

    /// <summary>
    /// The clip is mono at 1000 samples per second, so its length is seconds × 1000 samples; a Clip
    /// of 3 s gives 3000 samples.
    /// </summary>
    static AudioClip Sound(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    /// <summary>
    /// Slot i sits at x + i × dx at the same y. For example, count 2, x -1 and dx -2 give x = -1
    /// and x = -3.
    /// </summary>
    static Transform[] Slots(Component parent, int count, float x, float dx, float y)
    {
        return Enumerable.Range(0, count).Select(i => Go("Slot", parent, x + i * dx, y).transform).ToArray();
    }

    /// <summary>A Spine character: the skeleton (with its animator) and its shadow sprite.</summary>
    static SkeletonAnimator Skel(GameObject owner, IEnumerable<string> skins, string[] slots = null)
    {
        var skel = Add<Animator>("Spine", owner.transform).gameObject.AddComponent<SkeletonAnimator>();
        // Without a slot list, the asset gets an empty array rather than null.
        skel.skeletonDataAsset = new SkeletonDataAsset { skinNames = skins.ToArray(), slotNames = slots ?? new string[0] };
        skel.initialSkinName = skins.First();
        Add<SpriteRenderer>("Shadow", owner.transform);
        return skel;
    }

    static void On(UnityEvent e, UnityEngine.Object target, string method, object argument = null)
    {
        // A null argument adds a listener with no parameter. Any other value, including false, is
        // passed to the method on each call.
        if (argument == null) e.AddPersistentListener(target, method);
        else e.AddPersistentListener(target, method, argument);
    }

    static Scene NewVerse(int actions)
    {
        // The collider array starts empty and each event starts non-null, so Tappable can append
        // colliders and On can add listeners to any event.
        return new Scene { actionNumberToComplete = actions, interactionColliders = new BoxCollider2D[0], OnStartIntro = new UnityEvent(), OnStartLoop = new UnityEvent(), OnStartTuto = new UnityEvent(), OnTriggerAction = new UnityEvent(), OnStartOutro = new UnityEvent() };
    }

    /// <summary>A tap target of a verse, tapped `times` to complete it: its click tells the manager and
    /// runs the action wired to the returned event.</summary>
    UnityEvent Tappable(int verse, GameObject go, int times = 1)
    {
        var box = go.AddComponent<BoxCollider2D>();
        Scene scene = manager.sceneList[verse];
        // Append yields a new array, which replaces the verse's collider list.
        scene.interactionColliders = scene.interactionColliders.Append(box).ToArray();
        // The collider is added times over, so tapping every entry of the list completes the
        // verse.
        taps[verse].AddRange(Enumerable.Repeat<Collider2D>(box, times));
        UnityEvent click = go.AddComponent<SceneEventButton>().onClicked = new UnityEvent();
        // These two listeners are added before the caller's action listener, so the manager gets
        // the clicked object and then registers the action.
        On(click, manager, "SetObjectOnClick", go);
        On(click, manager, "RegisterAction");
        return click;
    }

    /// <summary>What both songs' scenes hold: the GameManager with its placeholder sung clips
    /// ({song}Audio/{language}/c{n}), lyrics, language button, stars, input, end screen.</summary>
    void Song(string song, int[] actions)
    {
        string[] languages = { "en", "fr", "es", "zh" };
        foreach (string language in languages)
            for (int i = 0; i < actions.Length * 2; i++) Resources.Register(song + "Audio/" + language + "/c" + i, Sound(language + i, Clip));
        GameObject gm = Go("GameManager");
        gm.AddComponent<Animator>();
        gm.AddComponent<AudioSource>();
        manager = gm.AddComponent<NurseryRhymesManager>();
        gm.AddComponent<SongClips>();
        manager.currentNurseryRhyme = song;
        // This is the last clip's index, 2n−1: 11 for Wheels and 7 for Head and Shoulders.
        manager.lastAudioClipNumber = actions.Length * 2 - 1;
        manager.loopClip = Sound("loop", 2f);
        manager.outroDelay = 2.5f;
        manager.endGameDelay = 1f;
        manager.lyricsAudioSourceOne = Add<AudioSource>("LyricsOne", gm.transform);
        manager.lyricsAudioSourceTwo = Add<AudioSource>("LyricsTwo", gm.transform);
        // Each flag sprite is named by its language code, which the language test reads back.
        manager.languagesList.AddRange(languages.Select(l => new NurseryLanguage { currentLanguage = l, buttonSprite = new Sprite { name = l } }));
        manager.sceneList.AddRange(actions.Select(NewVerse));
        manager.sceneLoaderRef = EndScreenScene.Loader();
        manager.uiEndGame = EndScreenScene.Prefab();
        EndScreenScene.InputManager().support2DColliders = true;

        text = Add<TextMeshProUGUI>("Lyrics");
        lyrics = manager.lyricsTimeStamps = text.gameObject.AddComponent<NurseryLyricsTimeStamps>();
        lyrics.nurseryRef = manager;
        // The two font names let a test tell which font the lyrics switched to.
        lyrics.normalFont = new TMP_FontAsset { name = "normal" };
        lyrics.pinYinFont = new TMP_FontAsset { name = "pinyin" };

        GameObject languageRoot = Go("LanguageButton");
        manager.languagesButtonBackground = Add<Image>("Shadow", languageRoot.transform);
        manager.languagesButton = Add<Image>("Flag", languageRoot.transform);
        languageButton = manager.languagesButton.gameObject.AddComponent<Button>();
        // A press cycles the language through the manager's ChangeLanguage.
        languageButton.onClick.AddPersistentListener(manager, "ChangeLanguage");

        // One object serves as both the manager's progression reference and the stars field the
        // tests read.
        stars = manager.uiProgRef = Add<Canvas>("UIProgression").gameObject.AddComponent<WheelsOnTheBusUIProgression>();
        stars.starParent = Go("Stars", stars).transform;
        stars.flyingStarParent = Go("FlyingStars", stars);
        stars.starPrefab = Resources.Asset(Add<Image>("Star").gameObject);
        stars.flyingStarPrefab = Resources.Asset(Add<Image>("FlyingStar").gameObject);
        stars.flyingStarPrefab.AddComponent<ParticleSystem>();
        stars.starHaloPrefab = Resources.Asset(Go("Halo"));
        stars.starParticlesPrefab = Resources.Asset(Go("StarParticles"));
        stars.TurnedOnStarSprite = new Sprite { name = "on" };
    }

    static GameObject Hand(Component parent)
    {
        // The hand starts at (0, -4) under its parent.
        TutorialHand hand = Add<TutorialHand>("TutorialHand", parent, 0, -4);
        hand.gameObject.AddComponent<Animator>();
        hand.handSprite = Go("Sprite", hand);
        hand.clickFinger = Add<Animator>("Finger", hand).gameObject;
        return hand.gameObject;
    }

    /// <summary>Verses: 0 wheels, 1 wipers, 2 bus stop (the driver lets kids on), 3 bumps, 4 horn and
    /// hens, 5 bus stop (the door lets kids off). The fifth kid boards and leaves in the end actions.</summary>
    public static NurseryScene Wheels()
    {
        var s = new NurseryScene();
        // Each count equals that verse's tap list. Verse 0 has two wheels tapped once each, 1 the
        // windshield three times, 2 the driver four times, 3 four kids once each, 4 the horn three
        // times, and 5 the door four times.
        s.Song("WheelsOnTheBus", new[] { 2, 3, 4, 4, 3, 4 });
        List<Scene> v = s.manager.sceneList;
        Transform gm = s.manager.transform;
        var cams = gm.gameObject.AddComponent<WheelsOnTheBusManager>();
        Transform outside = (cams.OutsideBusScene = Go("Outside", gm)).transform;
        Transform inside = (cams.InsideBusScene = Go("Inside", gm)).transform;
        cams.SideScrollCamera = Cam("SideScrollCamera", gm);
        cams.BusDriverSeatCamera = Cam("DriverSeatCamera", gm);
        cams.BusCorridorCamera = Cam("CorridorCamera", gm);
        Mover clouds = Add<Mover>("Clouds", outside, 0, 4);
        clouds.MoveDirection = Vector3.left;
        clouds.Speed = 1f;
        clouds.ChunkSize = 100f;

        s.bus = Go("Bus", outside);
        var wheels = Add<BusWheels>("BusWheels", outside);
        wheels.bus = s.bus;
        wheels.tutorialHand = s.hand = Hand(outside);
        wheels.busSound = Sound("bus");
        for (int i = 0; i < 2; i++)
        {
            // The wheels sit at x -2 and 2. Each wheel's first child is an inactive glow, which
            // the tutorial test reads through GetChild(0).
            GameObject wheel = Go("Wheel" + i, s.bus.transform, i * 4 - 2, -1);
            wheels.highlightedEffect.Add(Go("Glow", wheel.transform, active: false));
            On(s.Tappable(0, wheel), wheels, "AnimateBus", wheel);
        }
        On(v[0].OnStartTuto, wheels, "HighlightBusWheels", true);
        // A tap animates the bus with the tapped wheel; the triggered action, used in spectator
        // mode, calls it with no wheel.
        On(v[0].OnTriggerAction, wheels, "AnimateBus");
        // The hull belongs to no verse, so it can be tapped at any time.
        var busHull = Add<BusHull>("Hull", s.bus.transform, 1, 1.5f);
        s.hull = busHull.gameObject.AddComponent<BoxCollider2D>();
        busHull.hornBip = Go("HullBip", busHull, active: false);
        busHull.audioSource = busHull.gameObject.AddComponent<AudioSource>();
        s.tree = Add<BoxCollider2D>("Tree", outside, 6, 3);
        s.tree.gameObject.AddComponent<MultiTouchButtonPlayAudio>().tabClips = new[] { Sound("leaves") };

        BusStop stop = s.stop = Add<BusStop>("BusStop", outside);
        stop.tutorialHand = s.hand;
        stop.driver = Go("Driver", outside, 3, 1);
        stop.driverSkeletonAnimator = Skel(stop.driver, new[] { "Driver", "DriverHighlighted", "DriverBack" });
        On(s.Tappable(2, stop.driver, 4), stop, "KidHopOnTheBus", true);
        // This collider was added by Tappable above, so the lookup must come after that call. The
        // door, windshield and horn follow the same order.
        stop.driverCollider = stop.driver.GetComponent<BoxCollider2D>();
        GameObject door = Go("Door", outside, -1, 0.2f);
        On(s.Tappable(5, door, 4), stop, "KidHopOffTheBus", true);
        stop.doorCollider = door.GetComponent<BoxCollider2D>();
        stop.doorLeft = Go("DoorLeft", door.transform);
        stop.doorRight = Go("DoorRight", door.transform);
        stop.doorHighlight = Go("DoorGlow", door.transform, active: false);
        stop.kidsContainer = Go("Kids", outside).transform;
        stop.slotDoor = Go("SlotDoor", outside, -1, 0).transform;
        stop.slotsDriver = Slots(outside, 2, -1, -2, -2);
        stop.slotsInsideTheBus = Slots(outside, 5, 3, -0.8f, 0.5f);
        stop.slotsOutsidetheBus = Slots(outside, 5, 4, 1, -2);
        // Five kids stand at x 4 to 8. The fifth reuses the first skin name with a "b" suffix,
        // giving GenericBoy1b.
        stop.kids = Enumerable.Range(0, 5).Select(i => Go(kidSkins[i % 4] + (i < 4 ? "" : "b"), stop.kidsContainer, 4 + i, -2)).ToArray();
        foreach (GameObject kid in stop.kids) Skel(kid, new[] { kid.name + "Back", kid.name });
        stop.teacher = Go("Teacher", outside, 9, -2);
        Add<Animator>("Spine", stop.teacher.transform);
        // One clip serves for both opening and closing the doors.
        stop.doorsOpening = stop.doorsClosing = Sound("door");
        On(v[2].OnStartTuto, stop, "HighlightDriver", true);
        On(v[2].OnTriggerAction, stop, "KidHopOnTheBus", false);
        On(v[5].OnStartIntro, stop, "DriverHopOffTheBus");
        On(v[5].OnStartTuto, stop, "HighlightBusDoor", true);
        On(v[5].OnTriggerAction, stop, "KidHopOffTheBus", false);
        On(v[5].OnStartOutro, stop, "KidsAndTeacherWaving");

        // The wipers, bumps and horn share this inside hand.
        GameObject insideHand = Hand(inside);
        s.steeringWheel = Add<BusSteeringWheel>("SteeringWheel", inside, 4, -3).transform;
        BusWipers wipers = s.wipers = Add<BusWipers>("Wipers", inside);
        GameObject glass = Go("Windshield", inside, 0, 3);
        On(s.Tappable(1, glass, 3), wipers, "AnimateWiper", true);
        wipers.wiperCollider = glass.GetComponent<BoxCollider2D>();
        wipers.wiperLeft = Go("WiperLeft", glass.transform);
        wipers.wiperRight = Go("WiperRight", glass.transform);
        wipers.windshieldInactiveHighlight = Go("GlassGlow", glass.transform, active: false);
        wipers.tutorialHand = insideHand;
        wipers.blotSlots = Slots(glass.transform, 2, -1, 2, 0);
        var blot = Add<SpriteRenderer>("Blot");
        Add<ParticleSystem>("Splash", blot);
        wipers.blotPrefabs = new[] { Resources.Asset(blot.gameObject) };
        wipers.wiperSound = Sound("wiper");
        On(v[1].OnStartIntro, wipers, "SpawnBlot");
        On(v[1].OnStartTuto, wipers, "HighlightWipers", true);
        On(v[1].OnTriggerAction, wipers, "AnimateWiper", false);

        BusBump bump = Add<BusBump>("Bumps", inside);
        bump.cam = cams.BusCorridorCamera;
        bump.tutorialHand = insideHand;
        // Four characters, one per skin, stand at x -3, -1, 1 and 3.
        bump.characters = kidSkins.Select((name, i) => Go(name, inside, i * 2 - 3, 0)).ToList();
        foreach (GameObject kid in bump.characters)
        {
            Skel(kid, new[] { kid.name + "Back", kid.name + "HighlightedBack" });
            On(s.Tappable(3, kid), bump, "AnimateCharacter", kid);
        }
        On(v[3].OnStartTuto, bump, "HighlightCharactersHead", true);
        On(v[3].OnTriggerAction, bump, "AnimateBumps");

        BusHorn horn = s.horn = Add<BusHorn>("HornControl", inside);
        horn.hornButton = Go("Horn", inside, 0, -3);
        // Each of the three honks runs both listeners, the button animation and then a hen.
        UnityEvent honk = s.Tappable(4, horn.hornButton, 3);
        On(honk, horn, "AnimateHornButton", true);
        On(honk, horn, "AnimateHen");
        horn.hornCollider = horn.hornButton.GetComponent<BoxCollider2D>();
        horn.hornBip = Go("HornBip", horn.hornButton.transform, active: false);
        horn.hornButtonNormal = Add<SpriteRenderer>("Normal", horn.hornButton.transform);
        horn.hornButtonShadow = Add<SpriteRenderer>("Shadow", horn.hornButton.transform);
        horn.hornHighlight = Go("HornGlow", horn.hornButton.transform, active: false);
        horn.audioSource = horn.hornButton.AddComponent<AudioSource>();
        horn.tutorialHand = insideHand;
        // The hens start at x -7, -6 and -5. Their move positions are at x 0, 4 and 8, and the
        // full run ends with every hen at the last one.
        horn.hens = Enumerable.Range(0, 3).Select(i => Add<Animator>("Hen" + i, inside, i - 7, -1).gameObject).ToArray();
        horn.henMovePositions = Slots(inside, 3, 0, 4, -1);
        On(v[4].OnStartTuto, horn, "HighlightHornButton", true);
        On(v[4].OnTriggerAction, horn, "AnimateHornButton", false);
        On(v[4].OnTriggerAction, horn, "AnimateHen");
        return s;
    }

    /// <summary>Head and Shoulders: four verses, two in the light room and two in the scanner room.</summary>
    public static NurseryScene HeadNShoulders()
    {
        var s = new NurseryScene();
        // Four verses of one action each use clips c0 to c7. With no tap targets, these verses'
        // collider arrays stay empty.
        s.Song("HeadNShoulders", new[] { 1, 1, 1, 1 });
        List<Scene> v = s.manager.sceneList;
        var rooms = s.manager.gameObject.AddComponent<HeadNShouldersManager>();
        rooms.LightRoomCamera = s.lightCam = Cam("LightRoomCamera", s.manager);
        rooms.ScannerRoomCamera = s.scannerCam = Cam("ScannerRoomCamera", s.manager);

        LightScene light = s.lightRoom = Add<LightScene>("LightRoom");
        light.lightHalo = Go("Halo", light, active: false);
        light.nurseAnimator = Add<Animator>("Nurse", light, 2, 0);
        light.nurseTransform = light.nurseAnimator.transform;
        light.kidAnimator = Add<Animator>("Kid", light);
        light.kidTransform = light.kidAnimator.transform;
        light.kidSkeletonAnimator = Skel(light.kidAnimator.gameObject, kidSkins);
        light.kidStartingPos = Go("KidStart", light, -5, 0).transform;
        light.kidTargetPos = Go("KidTarget", light).transform;
        light.skeletonAnimator = Add<Animator>("Skeleton", light);
        On(v[0].OnStartIntro, light, "Init");
        On(v[1].OnStartIntro, light, "IncrementStep", light.kidAnimator);
        On(v[1].OnStartIntro, light, "TriggerNextMove", light.nurseAnimator);

        ScannerScene scanner = s.scanner = Add<ScannerScene>("ScannerRoom");
        scanner.skeletonAnimator = Add<Animator>("Skeleton", scanner);
        string limbs = "Clavicle ShoulderArmJoint Arm ElbowArmJoint Elbow ElbowForearmJoint Forearm WristArmJoint Hand|Pelvis Leg Knee Shin Foot";
        // For each limb group, the left-side names come before the right-side names. The first
        // group gives ClavicleL through HandL, then ClavicleR through HandR. The "Skeleton" prefix
        // then makes names such as SkeletonArmL, which the scanner test looks up.
        IEnumerable<string> bones = new[] { "Skull", "Body" }.Concat(limbs.Split('|').SelectMany(part => new[] { "L", "R" }.SelectMany(side => part.Split(' ').Select(b => b + side))));
        string[] slots = bones.Concat(new[] { "Mouth", "Nose", "Eyes", "EarL", "EarR" }).Select(b => "Skeleton" + b).ToArray();
        scanner.skeletonSkeletonAnimator = Skel(scanner.skeletonAnimator.gameObject, scanner.skeletonSkins, slots);
        scanner.skeletonAnimator.gameObject.AddComponent<ForceSkeletonBonesColor>();
        scanner.scannerAnimator = Add<Animator>("Scanner", scanner);
        scanner.boneFollower = Add<BoneFollower>("Focus", scanner);
        scanner.kidAnimator = Add<Animator>("Kid", scanner);
        scanner.kidGO = scanner.kidAnimator.gameObject;
        // There are eight skins: the four front skins, then the same four with "Back" appended.
        scanner.kidSkeletonAnimator = Skel(scanner.kidGO, kidSkins.Concat(kidSkins.Select(k => k + "Back")));
        scanner.kidStartingPos = Go("KidStart", scanner, -5, 0).transform;
        scanner.kidTargetPos = Go("Console", scanner, 3, 0).transform;
        On(v[2].OnStartIntro, scanner, "Init");
        On(v[3].OnStartIntro, scanner, "TurnOffScanner");
        Cam("UICamera", null);   // the lyrics' camera, still there when both rooms are off
        return s;
    }

    /// <summary>Taps a collider through the input manager once it can be tapped.</summary>
    public void Tap(Collider2D target)
    {
        // Waits until the collider is enabled and its object is active in the hierarchy. After 10
        // s, RunUntil throws instead of tapping.
        RunUntil(() => target.enabled && target.gameObject.activeInHierarchy, 10f);
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
        Input.SetMouse(point, true);
        // The press and the release each get their own frame, so the input manager sees a down and
        // then an up.
        EngineLoop.Frame(Dt);
        Input.SetMouse(point, false);
        EngineLoop.Frame(Dt);
    }

    public void RunUntil(Func<bool> done, float seconds)
    {
        // Steps Dt frames until the condition holds or the time runs out; 30 s is at most 600
        // frames. The condition is checked once more afterwards, so a timeout throws and names the
        // verse.
        for (float t = 0; t < seconds && !done(); t += Dt) EngineLoop.Frame(Dt);
        if (!done()) throw new TimeoutException("still waiting after " + seconds + " s in verse " + Verse);
    }

    /// <summary>Which words of the shown line are highlighted (characters in Chinese).</summary>
    public bool[] Lit()
    {
        // Only the first mesh's vertex colors are read.
        TMP_TextInfo info = text.textInfo;
        bool chars = lyrics.currentLanguage == "zh";
        // Chinese is measured per character and other languages per word. A word is judged by its
        // first character's first vertex, and a blue channel below 100 counts as lit.
        return Enumerable.Range(0, chars ? info.characterCount : info.wordCount)
            .Select(i => info.meshInfo[0].colors32[info.characterInfo[chars ? i : info.wordInfo[i].firstCharacterIndex].vertexIndex].b < 100).ToArray();
    }
}

/// <summary>What the GameManager's animation clips do at their events: the verse's clip starts the
/// loop as part one ends, then (used in spectator mode) triggers the action and the outro as part two
/// ends; the outro clip triggers the end actions, then ends the verse.</summary>
class SongClips : MonoBehaviour
{
    /// <summary>
    /// A value of -1 means idle. A trigger sets a timer to 0, and each frame adds Time.deltaTime to
    /// it.
    /// </summary>
    float verse = -1, outro = -1;

    /// <summary>
    /// Reports a time crossed during this frame: before &lt; at &lt;= after. For example, 2.98 to
    /// 3.03 crosses 3. Because before must be below the mark, each mark fires once per run.
    /// </summary>
    static bool Passes(float before, float after, float at) { return before < at && after >= at; }

    void Update()
    {
        var animator = GetComponent<Animator>();
        var manager = GetComponent<NurseryRhymesManager>();
        // Resetting the trigger consumes it, so a timer restarts only when the manager sets the
        // trigger again.
        if (animator.GetBool("TriggerScene")) { animator.ResetTrigger("TriggerScene"); verse = 0; }
        if (animator.GetBool("TriggerOutro")) { animator.ResetTrigger("TriggerOutro"); outro = 0; }
        if (verse >= 0)
        {
            float before = verse;
            verse += Time.deltaTime;
            if (Passes(before, verse, NurseryScene.Clip)) manager.AnimationEvent_StartLoop();
            if (Passes(before, verse, NurseryScene.Clip + 0.5f)) manager.AnimationEvent_TriggerAction();
            // At 6 s the verse timer stops and the outro starts, which ends this verse's events.
            if (Passes(before, verse, 2 * NurseryScene.Clip)) { verse = -1; manager.AnimationEvent_StartOutro(); }
        }
        if (outro >= 0)
        {
            float before = outro;
            outro += Time.deltaTime;
            // End actions run 0.3 s into the outro. At 2 s, EndScene is sent to the components on
            // the GameManager.
            if (Passes(before, outro, 0.3f)) manager.AnimationEvent_TriggerEndActions();
            if (outro >= 2f) { outro = -1; SendMessage("EndScene"); }
        }
    }
}
