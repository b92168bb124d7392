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

class NurseryScene
{
    public const float Clip = 3f, Dt = 0.05f;
    public NurseryRhymesManager manager;
    public NurseryLyricsTimeStamps lyrics;
    public TMP_Text text;
    public WheelsOnTheBusUIProgression stars;
    public Button languageButton;
    public GameObject bus, hand, lightCam, scannerCam;
    public BusWipers wipers;
    public BusStop stop;
    public BusBump bump;
    public BusHorn horn;
    public LightScene lightRoom;
    public ScannerScene scanner;
    /// <summary>What the kid taps, in order, to complete each verse.</summary>
    public List<Collider2D>[] taps = Enumerable.Range(0, 6).Select(_ => new List<Collider2D>()).ToArray();
    static readonly string[] kidSkins = { "GenericBoy1", "GenericBoy2", "GenericGirl1", "GenericGirl2" };

    public int Verse { get { return manager.GetComponent<Animator>().GetInteger("SceneIndex"); } }

    public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static GameObject Cam(string name, Transform parent)
    {
        GameObject go = Go(name, parent);
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        go.AddComponent<Camera>().orthographic = true;
        return go;
    }

    static AudioClip Sound(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    static Transform[] Slots(Transform parent, int count, float x, float dx, float y)
    {
        return Enumerable.Range(0, count).Select(i => Go("Slot", parent, x + i * dx, y).transform).ToArray();
    }

    /// <summary>A Spine character: the skeleton (with its animator) and its shadow sprite.</summary>
    static SkeletonAnimator Skel(GameObject owner, IEnumerable<string> skins, string[] slots = null)
    {
        GameObject spine = Go("Spine", owner.transform);
        spine.AddComponent<Animator>();
        var skel = spine.AddComponent<SkeletonAnimator>();
        skel.skeletonDataAsset = new SkeletonDataAsset { skinNames = skins.ToArray(), slotNames = slots ?? new string[0] };
        skel.initialSkinName = skins.First();
        Go("Shadow", owner.transform).AddComponent<SpriteRenderer>();
        return skel;
    }

    static Scene NewVerse(int actions)
    {
        return new Scene { actionNumberToComplete = actions, interactionColliders = new BoxCollider2D[0], OnStartIntro = new UnityEvent(), OnStartLoop = new UnityEvent(), OnStartTuto = new UnityEvent(), OnTriggerAction = new UnityEvent(), OnStartOutro = new UnityEvent() };
    }

    /// <summary>A tap target of a verse: its collider, tapped `times` to complete the verse; its click
    /// tells the manager and the returned event runs the action.</summary>
    UnityEvent Tappable(int verse, GameObject go, int times = 1)
    {
        var box = go.AddComponent<BoxCollider2D>();
        Scene scene = manager.sceneList[verse];
        scene.interactionColliders = scene.interactionColliders.Append(box).ToArray();
        taps[verse].AddRange(Enumerable.Repeat<Collider2D>(box, times));
        UnityEvent click = go.AddComponent<SceneEventButton>().onClicked = new UnityEvent();
        click.AddPersistentListener(manager, "SetObjectOnClick", go);
        click.AddPersistentListener(manager, "RegisterAction");
        return click;
    }

    /// <summary>Placeholder sung clips {song}Audio/{language}/c{n}, each Clip seconds long.</summary>
    static void RegisterClips(string song, int count)
    {
        foreach (string language in new[] { "en", "fr", "es", "zh" })
            for (int i = 0; i < count; i++) Resources.Register(song + "Audio/" + language + "/c" + i, Sound(language + i, Clip));
    }

    /// <summary>What both songs' scenes hold: the GameManager, lyrics, language button, stars, input.</summary>
    void Song(string song, int[] actions)
    {
        RegisterClips(song, actions.Length * 2);
        GameObject gm = Go("GameManager");
        gm.AddComponent<Animator>();
        gm.AddComponent<AudioSource>();
        manager = gm.AddComponent<NurseryRhymesManager>();
        gm.AddComponent<SongClips>();
        manager.currentNurseryRhyme = song;
        manager.lastAudioClipNumber = actions.Length * 2 - 1;
        manager.loopClip = Sound("loop", 2f);
        manager.outroDelay = 2.5f;
        manager.endGameDelay = 1f;
        manager.lyricsAudioSourceOne = Go("LyricsOne", gm.transform).AddComponent<AudioSource>();
        manager.lyricsAudioSourceTwo = Go("LyricsTwo", gm.transform).AddComponent<AudioSource>();
        foreach (string language in new[] { "en", "fr", "es", "zh" })
            manager.languagesList.Add(new NurseryLanguage { currentLanguage = language, buttonSprite = new Sprite { name = language }, buttonSpriteShadow = new Sprite() });
        manager.sceneList.AddRange(actions.Select(NewVerse));
        manager.sceneLoaderRef = EndScreenScene.Loader();
        manager.uiEndGame = EndScreenScene.Prefab();
        EndScreenScene.InputManager().support2DColliders = true;

        GameObject lyricsGo = Go("Lyrics");
        text = lyricsGo.AddComponent<TextMeshProUGUI>();
        lyrics = manager.lyricsTimeStamps = lyricsGo.AddComponent<NurseryLyricsTimeStamps>();
        lyrics.nurseryRef = manager;
        lyrics.normalFont = new TMP_FontAsset { name = "normal" };
        lyrics.pinYinFont = new TMP_FontAsset { name = "pinyin" };
        lyrics.normalMat = new Material(Shader.Find("normal"));
        lyrics.chineseMat = new Material(Shader.Find("chinese"));

        GameObject languageRoot = Go("LanguageButton");
        manager.languagesButtonBackground = Go("Shadow", languageRoot.transform).AddComponent<Image>();
        manager.languagesButton = Go("Flag", languageRoot.transform).AddComponent<Image>();
        languageButton = manager.languagesButton.gameObject.AddComponent<Button>();
        languageButton.onClick.AddPersistentListener(manager, "ChangeLanguage");

        GameObject ui = Go("UIProgression");
        ui.AddComponent<Canvas>();
        stars = manager.uiProgRef = ui.AddComponent<WheelsOnTheBusUIProgression>();
        stars.starParent = Go("Stars", ui.transform).transform;
        stars.flyingStarParent = Go("FlyingStars", ui.transform);
        GameObject star = Go("Star");
        star.AddComponent<Image>();
        GameObject flying = Go("FlyingStar");
        flying.AddComponent<Image>();
        flying.AddComponent<ParticleSystem>();
        stars.starPrefab = Resources.Asset(star);
        stars.flyingStarPrefab = Resources.Asset(flying);
        stars.starHaloPrefab = Resources.Asset(Go("Halo"));
        stars.starParticlesPrefab = Resources.Asset(Go("StarParticles"));
        stars.TurnedOnStarSprite = new Sprite { name = "on" };
        stars.TurnedOffStarSprite = new Sprite { name = "off" };
    }

    static GameObject Hand(Transform parent)
    {
        GameObject hand = Go("TutorialHand", parent, 0, -4);
        hand.AddComponent<Animator>();
        TutorialHand tutorial = hand.AddComponent<TutorialHand>();
        tutorial.handSprite = Go("Sprite", hand.transform);
        tutorial.clickFinger = Go("Finger", hand.transform);
        tutorial.clickFinger.AddComponent<Animator>();
        return hand;
    }

    /// <summary>Verses: 0 wheels, 1 wipers, 2 bus stop (the driver lets kids on), 3 bumps, 4 horn and
    /// hens, 5 bus stop (the door lets kids off). The fifth kid boards and leaves in the end actions.</summary>
    public static NurseryScene Wheels()
    {
        var s = new NurseryScene();
        s.Song("WheelsOnTheBus", new[] { 2, 3, 4, 4, 3, 4 });
        List<Scene> v = s.manager.sceneList;
        Transform gm = s.manager.transform;
        var cams = s.manager.gameObject.AddComponent<WheelsOnTheBusManager>();
        Transform outside = (cams.OutsideBusScene = Go("Outside", gm)).transform;
        Transform inside = (cams.InsideBusScene = Go("Inside", gm)).transform;
        cams.SideScrollCamera = Cam("SideScrollCamera", gm);
        cams.BusDriverSeatCamera = Cam("DriverSeatCamera", gm);
        cams.BusCorridorCamera = Cam("CorridorCamera", gm);
        Mover clouds = Go("Clouds", outside, 0, 4).AddComponent<Mover>();
        clouds.MoveDirection = Vector3.left;
        clouds.Speed = 1f;
        clouds.ChunkSize = 100f;

        s.bus = Go("Bus", outside);
        var wheels = Go("BusWheels", outside).AddComponent<BusWheels>();
        wheels.bus = s.bus;
        wheels.tutorialHand = s.hand = Hand(outside);
        wheels.busSound = Sound("bus");
        for (int i = 0; i < 2; i++)
        {
            GameObject wheel = Go("Wheel" + i, s.bus.transform, i * 4 - 2, -1);
            wheels.highlightedEffect.Add(Go("Glow", wheel.transform));
            s.Tappable(0, wheel).AddPersistentListener(wheels, "AnimateBus", wheel);
        }
        v[0].OnStartTuto.AddPersistentListener(wheels, "HighlightBusWheels", true);
        v[0].OnTriggerAction.AddPersistentListener(wheels, "AnimateBus");
        GameObject hull = Go("Hull", s.bus.transform, 1, 1.5f);
        hull.AddComponent<BoxCollider2D>();
        var busHull = hull.AddComponent<BusHull>();
        busHull.hornBip = Go("HullBip", hull.transform);
        busHull.audioSource = hull.AddComponent<AudioSource>();
        GameObject tree = Go("Tree", outside, 6, 3);
        tree.AddComponent<BoxCollider2D>();
        tree.AddComponent<MultiTouchButtonPlayAudio>().tabClips = new[] { Sound("leaves") };

        BusStop stop = s.stop = Go("BusStop", outside).AddComponent<BusStop>();
        stop.tutorialHand = s.hand;
        stop.driver = Go("Driver", outside, 3, 1);
        stop.driverSkeletonAnimator = Skel(stop.driver, new[] { "Driver", "DriverHighlighted", "DriverBack" });
        s.Tappable(2, stop.driver, 4).AddPersistentListener(stop, "KidHopOnTheBus", true);
        stop.driverCollider = stop.driver.GetComponent<BoxCollider2D>();
        GameObject door = Go("Door", outside, -1, 0.2f);
        s.Tappable(5, door, 4).AddPersistentListener(stop, "KidHopOffTheBus", true);
        stop.doorCollider = door.GetComponent<BoxCollider2D>();
        stop.doorLeft = Go("DoorLeft", door.transform);
        stop.doorRight = Go("DoorRight", door.transform);
        stop.doorHighlight = Go("DoorGlow", door.transform);
        stop.kidsContainer = Go("Kids", outside).transform;
        stop.slotDoor = Go("SlotDoor", outside, -1, 0).transform;
        stop.slotsDriver = Slots(outside, 2, -1, -2, -2);
        stop.slotsInsideTheBus = Slots(outside, 5, 3, -0.8f, 0.5f);
        stop.slotsOutsidetheBus = Slots(outside, 5, 4, 1, -2);
        stop.kids = Enumerable.Range(0, 5).Select(i => Go(kidSkins[i % 4] + (i < 4 ? "" : "b"), stop.kidsContainer, 4 + i, -2)).ToArray();
        foreach (GameObject kid in stop.kids) Skel(kid, new[] { kid.name + "Back", kid.name });
        stop.teacher = Go("Teacher", outside, 9, -2);
        Go("Spine", stop.teacher.transform).AddComponent<Animator>();
        stop.doorsOpening = Sound("open");
        stop.doorsClosing = Sound("close");
        v[2].OnStartTuto.AddPersistentListener(stop, "HighlightDriver", true);
        v[2].OnTriggerAction.AddPersistentListener(stop, "KidHopOnTheBus", false);
        v[5].OnStartIntro.AddPersistentListener(stop, "DriverHopOffTheBus");
        v[5].OnStartTuto.AddPersistentListener(stop, "HighlightBusDoor", true);
        v[5].OnTriggerAction.AddPersistentListener(stop, "KidHopOffTheBus", false);
        v[5].OnStartOutro.AddPersistentListener(stop, "KidsAndTeacherWaving");

        GameObject insideHand = Hand(inside);
        Go("SteeringWheel", inside, 4, -3).AddComponent<BusSteeringWheel>();
        BusWipers wipers = s.wipers = Go("Wipers", inside).AddComponent<BusWipers>();
        GameObject glass = Go("Windshield", inside, 0, 3);
        s.Tappable(1, glass, 3).AddPersistentListener(wipers, "AnimateWiper", true);
        wipers.wiperCollider = glass.GetComponent<BoxCollider2D>();
        wipers.wiperLeft = Go("WiperLeft", glass.transform);
        wipers.wiperRight = Go("WiperRight", glass.transform);
        wipers.windshieldInactiveHighlight = Go("GlassGlow", glass.transform);
        wipers.tutorialHand = insideHand;
        wipers.blotSlots = Slots(glass.transform, 2, -1, 2, 0);
        GameObject blot = Go("Blot");
        blot.AddComponent<SpriteRenderer>();
        Go("Splash", blot.transform).AddComponent<ParticleSystem>();
        wipers.blotPrefabs = new[] { Resources.Asset(blot) };
        wipers.wiperSound = Sound("wiper");
        v[1].OnStartIntro.AddPersistentListener(wipers, "SpawnBlot");
        v[1].OnStartTuto.AddPersistentListener(wipers, "HighlightWipers", true);
        v[1].OnTriggerAction.AddPersistentListener(wipers, "AnimateWiper", false);

        BusBump bump = s.bump = Go("Bumps", inside).AddComponent<BusBump>();
        bump.cam = cams.BusCorridorCamera;
        bump.tutorialHand = insideHand;
        bump.characters = kidSkins.Select((name, i) => Go(name, inside, i * 2 - 3, 0)).ToList();
        foreach (GameObject kid in bump.characters)
        {
            Skel(kid, new[] { kid.name + "Back", kid.name + "HighlightedBack" });
            s.Tappable(3, kid).AddPersistentListener(bump, "AnimateCharacter", kid);
        }
        v[3].OnStartTuto.AddPersistentListener(bump, "HighlightCharactersHead", true);
        v[3].OnTriggerAction.AddPersistentListener(bump, "AnimateBumps");

        BusHorn horn = s.horn = Go("HornControl", inside).AddComponent<BusHorn>();
        horn.hornButton = Go("Horn", inside, 0, -3);
        UnityEvent honk = s.Tappable(4, horn.hornButton, 3);
        honk.AddPersistentListener(horn, "AnimateHornButton", true);
        honk.AddPersistentListener(horn, "AnimateHen");
        horn.hornCollider = horn.hornButton.GetComponent<BoxCollider2D>();
        horn.hornBip = Go("HornBip", horn.hornButton.transform);
        horn.hornButtonNormal = Go("Normal", horn.hornButton.transform).AddComponent<SpriteRenderer>();
        horn.hornButtonShadow = Go("Shadow", horn.hornButton.transform).AddComponent<SpriteRenderer>();
        horn.hornHighlight = Go("HornGlow", horn.hornButton.transform);
        horn.audioSource = horn.hornButton.AddComponent<AudioSource>();
        horn.tutorialHand = insideHand;
        horn.hens = Enumerable.Range(0, 3).Select(i => Go("Hen" + i, inside, i - 7, -1)).ToArray();
        foreach (GameObject hen in horn.hens) hen.AddComponent<Animator>();
        horn.henMovePositions = Slots(inside, 3, 0, 4, -1);
        v[4].OnStartTuto.AddPersistentListener(horn, "HighlightHornButton", true);
        v[4].OnTriggerAction.AddPersistentListener(horn, "AnimateHornButton", false);
        v[4].OnTriggerAction.AddPersistentListener(horn, "AnimateHen");
        return s;
    }

    /// <summary>Head and Shoulders: four verses, two in the light room and two in the scanner room.</summary>
    public static NurseryScene HeadNShoulders()
    {
        var s = new NurseryScene();
        s.Song("HeadNShoulders", new[] { 1, 1, 1, 1 });
        List<Scene> v = s.manager.sceneList;
        var rooms = s.manager.gameObject.AddComponent<HeadNShouldersManager>();
        rooms.LightRoomCamera = s.lightCam = Cam("LightRoomCamera", s.manager.transform);
        rooms.ScannerRoomCamera = s.scannerCam = Cam("ScannerRoomCamera", s.manager.transform);

        LightScene light = s.lightRoom = Go("LightRoom").AddComponent<LightScene>();
        light.lightHalo = Go("Halo", light.transform);
        light.nurseTransform = Go("Nurse", light.transform, 2, 0).transform;
        light.nurseAnimator = light.nurseTransform.gameObject.AddComponent<Animator>();
        GameObject kid = Go("Kid", light.transform);
        light.kidTransform = kid.transform;
        light.kidAnimator = kid.AddComponent<Animator>();
        light.kidSkeletonAnimator = Skel(kid, kidSkins);
        light.kidStartingPos = Go("KidStart", light.transform, -5, 0).transform;
        light.kidTargetPos = Go("KidTarget", light.transform, 0, 0).transform;
        light.skeletonAnimator = Go("Skeleton", light.transform).AddComponent<Animator>();
        v[0].OnStartIntro.AddPersistentListener(light, "Init");
        v[1].OnStartIntro.AddPersistentListener(light, "IncrementStep", light.kidAnimator);
        v[1].OnStartIntro.AddPersistentListener(light, "TriggerNextMove", light.nurseAnimator);

        ScannerScene scanner = s.scanner = Go("ScannerRoom").AddComponent<ScannerScene>();
        GameObject skeleton = Go("Skeleton", scanner.transform);
        scanner.skeletonAnimator = skeleton.AddComponent<Animator>();
        string[] bones = { "Skull", "Body" };
        foreach (string side in new[] { "L", "R" })
            bones = bones.Concat("Clavicle ShoulderArmJoint Arm ElbowArmJoint Elbow ElbowForearmJoint Forearm WristArmJoint Hand".Split(' ').Select(b => b + side)).ToArray();
        foreach (string side in new[] { "L", "R" })
            bones = bones.Concat("Pelvis Leg Knee Shin Foot".Split(' ').Select(b => b + side)).ToArray();
        string[] slots = bones.Concat(new[] { "Mouth", "Nose", "Eyes", "EarL", "EarR" }).Select(b => "Skeleton" + b).ToArray();
        scanner.skeletonSkeletonAnimator = Skel(skeleton, scanner.skeletonSkins, slots);
        skeleton.AddComponent<ForceSkeletonBonesColor>();
        scanner.scannerAnimator = Go("Scanner", scanner.transform).AddComponent<Animator>();
        scanner.boneFollower = Go("Focus", scanner.transform).AddComponent<BoneFollower>();
        scanner.kidGO = Go("Kid", scanner.transform);
        scanner.kidAnimator = scanner.kidGO.AddComponent<Animator>();
        scanner.kidSkeletonAnimator = Skel(scanner.kidGO, kidSkins.Concat(kidSkins.Select(k => k + "Back")));
        scanner.kidStartingPos = Go("KidStart", scanner.transform, -5, 0).transform;
        scanner.kidTargetPos = Go("Console", scanner.transform, 3, 0).transform;
        v[2].OnStartIntro.AddPersistentListener(scanner, "Init");
        v[3].OnStartIntro.AddPersistentListener(scanner, "TurnOffScanner");
        return s;
    }

    /// <summary>Taps a collider through the input manager once it can be tapped.</summary>
    public void Tap(Collider2D target)
    {
        RunUntil(() => target.enabled && target.gameObject.activeInHierarchy, 10f);
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
        Input.SetMouse(point, true);
        EngineLoop.Frame(Dt);
        Input.SetMouse(point, false);
        EngineLoop.Frame(Dt);
    }

    public void RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += Dt) EngineLoop.Frame(Dt);
        if (!done()) throw new TimeoutException("still waiting after " + seconds + " s");
    }

    /// <summary>Which words of the shown line are highlighted (characters in Chinese).</summary>
    public bool[] Lit()
    {
        TMP_TextInfo info = text.textInfo;
        bool chars = lyrics.currentLanguage == "zh";
        return Enumerable.Range(0, chars ? info.characterCount : info.wordCount)
            .Select(i => info.meshInfo[0].colors32[info.characterInfo[chars ? i : info.wordInfo[i].firstCharacterIndex].vertexIndex].b < 100).ToArray();
    }
}

/// <summary>What the GameManager's animation clips do at their events: the verse's clip starts the
/// loop as part one ends, then (used in spectator mode) triggers the action and the outro as part two
/// ends; the outro clip triggers the end actions, then ends the verse.</summary>
class SongClips : MonoBehaviour
{
    float verse = -1, outro = -1;

    static bool Passes(float before, float after, float at) { return before < at && after >= at; }

    void Update()
    {
        var animator = GetComponent<Animator>();
        var manager = GetComponent<NurseryRhymesManager>();
        if (animator.GetBool("TriggerScene")) { animator.ResetTrigger("TriggerScene"); verse = 0; }
        if (animator.GetBool("TriggerOutro")) { animator.ResetTrigger("TriggerOutro"); outro = 0; }
        if (verse >= 0)
        {
            float before = verse;
            verse += Time.deltaTime;
            if (Passes(before, verse, NurseryScene.Clip)) manager.AnimationEvent_StartLoop();
            if (Passes(before, verse, NurseryScene.Clip + 0.5f)) manager.AnimationEvent_TriggerAction();
            if (Passes(before, verse, 2 * NurseryScene.Clip)) { verse = -1; manager.AnimationEvent_StartOutro(); }
        }
        if (outro >= 0)
        {
            float before = outro;
            outro += Time.deltaTime;
            if (Passes(before, outro, 0.3f)) manager.AnimationEvent_TriggerEndActions();
            if (outro >= 2f) { outro = -1; SendMessage("EndScene"); }
        }
    }
}
