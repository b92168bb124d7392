/*
 * Builds, in code, the prefabs and scenes of the first-person bus game. Tiles are registered as
 * resource assets with a 100 × 100 trigger box and a `BezierCurve` road. `Level` registers
 * "Levels/Level_n" with an `FPSBusLevelCreator` that holds the layout cells and those tile
 * prefabs, plus an `FPSBusLevelGrid` pointing to it. `BuildFPS` wires the bus parts into one
 * another: the controller and engine refer to each other, and driving, starters, wipers, settings,
 * customization, game manager and progress bar each hold references to these.
 * `BuildLevelSelection` builds the level map canvas with its button template.
 */
using System;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using T = BusStreetTileType;

/// <summary>What the level selection and first-person scenes and their prefabs hold: the levels "Levels/Level_N"
/// and their tiles (100 units a side, the road along local +z), the bus, its cockpit under the main camera.</summary>
static class FPSBusScene
{
    /// <summary>
    /// The three goal sprites the level creator receives as its list of goals.
    /// </summary>
    public static readonly Sprite[] Goals = { new Sprite { name = "school" }, new Sprite { name = "house" }, new Sprite { name = "library" } };

    public static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    /// <summary>
    /// Places a road point on the tile plane, at a height of 0.5.
    /// </summary>
    static Vector3 P(float x, float z) { return V(x, .5f, z); }

    /// <summary>
    /// The parent is set without keeping world position, so x, y and z are local offsets; a null
    /// parent leaves the object at the root.
    /// </summary>
    public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = V(x, y, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds the component, then runs the optional setter on it before returning it.
    /// </summary>
    public static C Add<C>(this GameObject go, Action<C> set = null) where C : Component { C c = go.AddComponent<C>(); set?.Invoke(c); return c; }

    /// <summary>
    /// A box centred at z along the road, `width` wide, 10 high and `length` long; a trigger unless
    /// told otherwise.
    /// </summary>
    static GameObject Box(this GameObject go, float z, float length, bool trigger = true, float width = 10)
    {
        return go.Add<BoxCollider>(b => { b.center = V(0, 0, z); b.size = V(width, 10, length); b.isTrigger = trigger; }).gameObject;
    }

    static BezierCurve Curve(Transform parent, params Vector3[] points) { return Go("Curve", parent).Add<BezierCurve>(c => c.points = points); }
    static AudioClip Clip() { return AudioClip.Create("clip", 22050, 1, 44100, false); }

    /// <summary>
    /// Without road points, the curve runs straight from z = -50 to z = 50, through the whole tile
    /// along +z. The setter runs before the curve is assigned.
    /// </summary>
    static GameObject Tile(string name, Action<FPSBusTile> set, params Vector3[] road)
    {
        GameObject root = Resources.Asset(new GameObject(name)).Box(0, 100, true, 100);
        root.Add<FPSBusTile>(t => { set(t); t.curve = Curve(root.transform, road.Length > 0 ? road : new[] { P(0, -50), P(0, 50) }); });
        return root;
    }

    /// <summary>
    /// A 20-long trigger at the centre; a green-light event does not check for stops, and a red one
    /// does.
    /// </summary>
    static GameObject Lights(GameObject go, bool green)
    {
        go.Box(0, 20).Add<TrafficLightTrigger>(t =>
        {
            t.isGreenLightEvent = green; t.isStopChecker = !green;
            t.redLight = Go("Red", go.transform); t.greenLight = Go("Green", go.transform);
        });
        return go;
    }

    /// <summary>
    /// The group starts inactive and holds one animal that walks the shared path, with an inactive
    /// "Panic" child.
    /// </summary>
    static GameObject Animals(Transform parent, string name, BezierCurve path)
    {
        GameObject group = Go(name, parent, active: false), animal = Go(name + "1", group.transform);
        animal.Add<Animator>().gameObject.Add<SplineWalker>(w => w.spline = path);
        Go("Panic", animal.transform, active: false);
        return group;
    }

    /// <summary>
    /// A straight tile holding an inactive kid event and an inactive animal event, both handed to
    /// the `PedEventRandomizer` along with a green-light event.
    /// </summary>
    static GameObject Crossing()
    {
        GameObject tile = Tile("Crossing", t => t.isStraightRoad = true);
        GameObject kids = Go("KidEvent", tile.transform, active: false), animals = Go("AnimalsEvent", tile.transform, active: false);
        GameObject kid = Go("Kid", kids.transform, 8, .5f, 5);
        // The kid's path leads from its start at (8, 5) to (1, 0) beside the road's centre line,
        // and its walker starts disabled.
        kid.Add<SplineWalker>(w => { w.enabled = false; w.spline = Curve(kids.transform, P(8, 5), P(1, 0)); });
        GameObject skin = Go("Skin", kid.transform);
        skin.Add<Animator>().gameObject.Add<SkeletonAnimator>(s => s.skeletonDataAsset = new SkeletonDataAsset { skinNames = new[] { "Boy", "Girl", "Teacher" } });
        tile.Add<PedCrossingTileChildManager>(m =>
        {
            m.enabled = false; m.childs.Add(kid); m.closeDoorAudio = Clip();
            // The waving trigger is 4 long and centred 30 units before the middle; the pickup
            // trigger is 20 long and centred on it.
            m.kidsWavingTrigger = Go("KidsWave", kids.transform, active: false).Box(-30, 4);
            m.busTrigger = Go("PickUpKidTrigger", kids.transform, active: false).Box(0, 20);
        });
        BezierCurve path = Curve(animals.transform, P(-8, 0), P(8, 0));
        Lights(animals, false).Add<AudioSource>();
        animals.Add<AnimalCrossing>(a =>
        {
            a.animals = new[] { Animals(animals.transform, "Hens", path), Animals(animals.transform, "Rabbits", path) };
            a.fence = Go("Fence", animals.transform); a.animalsDestinations = new Transform[0];
            a.chickenNoise = a.rabbitNoise = Clip();
        });
        tile.Add<PedEventRandomizer>(r =>
        {
            r.kidEvent = kids; r.animalsEvent = animals;
            r.greenLightEvent = Lights(Go("GreenLightEvent", tile.transform, active: false), true);
        });
        return tile;
    }

    /// <summary>
    /// The road ends at z = -10. The switcher's trigger spans z -25 to -15 just before that point,
    /// and the left and right splines continue from (0, -10) to the tile's side edges at x = ±50.
    /// </summary>
    static GameObject Intersection()
    {
        GameObject tile = Tile("Intersection", t =>
        {
            t.isIntersection = true;
            t.intersectionLeftSign = Go("LeftSign", t.transform).Add<SpriteRenderer>(); t.intersectionRightSign = Go("RightSign", t.transform).Add<SpriteRenderer>();
        }, P(0, -50), P(0, -10));
        Go("Switcher", tile.transform).Box(-20, 10).Add<IntersectionBezierSwitcher>(s =>
        {
            s.leftSpline = Curve(tile.transform, P(0, -10), P(0, 0), P(-20, 0), P(-50, 0));
            s.rightSpline = Curve(tile.transform, P(0, -10), P(0, 0), P(20, 0), P(50, 0));
        });
        return tile;
    }

    /// <summary>
    /// Three inactive children for the end tile. The drop-off trigger spans z -35 to -5, and the
    /// dead end spans 40 to 50 at the far edge.
    /// </summary>
    static GameObject School()
    {
        GameObject tile = Tile("School", t => { });
        for (int i = 0; i < 3; i++) tile.GetComponent<FPSBusTile>().endTileChilds.Add(Go("Child" + i, tile.transform, active: false).Add<Animator>().gameObject);
        Go("DropKids", tile.transform).Box(-20, 30);
        Go("DeadEnd", tile.transform).Box(45, 10);
        return tile;
    }

    /// <summary>
    /// A scenery tile has no collider or road, only a tree and two inactive signs.
    /// </summary>
    static GameObject Scenery()
    {
        GameObject tile = Resources.Asset(new GameObject("Scenery"));
        Go("Tree", tile.transform).Add<FPSBusBillboardTree>();
        tile.Add<FakeSignRandomizer>(f => f.signs = new[] { Go("Sign", tile.transform, active: false), Go("Sign", tile.transform, active: false) });
        return tile;
    }

    public static BusStreetTiles Cell(T type, int x, int y, float rotation = 0, BusStreetTileWeather weather = 0, int leftAdd = 0, int rightAdd = 1)
    {
        return new BusStreetTiles { type = type, position = new Vector2(x, y), rotation = rotation, weather = weather, leftTurnAddTiles = leftAdd, rightTurnAddTiles = rightAdd };
    }

    /// <summary>Registers Levels/Level_n: the tile prefabs and the layout, the grid as wide and high as its cells.</summary>
    public static void Level(int n, params BusStreetTiles[] cells)
    {
        GameObject root = Resources.Register("Levels/Level_" + n, new GameObject("Level_" + n));
        GameObject straight = Tile("Straight", t => t.isStraightRoad = true), school = School(), scenery = Scenery();
        var levelCreator = root.Add<FPSBusLevelCreator>(l =>
        {
            l.streetTiles = cells.ToList();
            l.gridWidth = (int)cells.Max(c => c.position.x); l.gridHeight = (int)cells.Max(c => c.position.y);
            l.offSetX = l.offSetZ = 100; l.goodPathTileCount = cells.Length; l.currentGoalSprite = Goals.ToList();
            // Each prefab list repeats the same prefab three times.
            l.straightTilePrefab = Enumerable.Repeat(straight, 3).ToList(); l.schoolEndTiles = Enumerable.Repeat(school, 3).ToList(); l.emptyTiles = Enumerable.Repeat(scenery, 3).ToList();
            l.straightTileCrossingPrefab = Crossing(); l.intersectionPrefab = Intersection();
            // The right curve enters at the bottom edge (0, -50) and leaves at the right edge (50,
            // 0).
            l.rightCurvePrefab = Tile("RightCurve", t => t.isRightCurve = true, P(0, -50), P(0, -22.4f), P(22.4f, 0), P(50, 0));
            // The Catmull-Rom control points are child transforms at height 0 that reach 40 units
            // past each end of the tile.
            l.rightCurvePrefab.Add<CatmullRomSpline>(s => s.points = new[] { P(0, -90), P(0, -50), P(50, 0), P(90, 0) }.Select(p => Go("P", s.transform, p.x, 0, p.z).transform).ToArray());
        });
        root.Add<FPSBusLevelGrid>(g => g.levelCreatorRef = levelCreator);
    }

    /// <summary>The "WheelsOnTheBusFPS" scene: the bus, its cockpit under the main camera, the progress bar, the game manager.</summary>
    public static void BuildFPS()
    {
        GameObject bus = Go("Bus"), body = Go("Body", bus.transform), cam = Go("FPSCamera", null, 0, 1000, 0), ui = Go("UI"), coins = Go("Coins", ui.transform, 5);
        bus.Add<Rigidbody>().gameObject.Box(0, 4, false, 2).Add<AudioSource>(a => a.clip = Clip());
        // The walker, controller and engine start disabled.
        var walker = bus.Add<SplineWalker>(w => { w.enabled = false; w.lookForward = true; });
        var c = bus.Add<FPSBusController>(b => b.enabled = false);
        var e = bus.Add<FPSBusEngine>(b => b.enabled = false);
        cam.tag = "MainCamera";
        cam.Add<Camera>();
        Go("Cloud", cam.transform, 0, 20, 80).Add<Mover>(m => { m.MoveDirection = Vector3.right; m.Speed = 5; m.ChunkSize = 50; });
        // The controls are children of the camera, 5 units in front of it, with thin square box
        // colliders; only drawn controls get a `MeshRenderer`.
        GameObject Control(string name, float x, float y, float size, bool drawn = true)
        {
            GameObject go = Go(name, cam.transform, x, y, 5);
            go.Add<BoxCollider>(b => b.size = V(size, size, .1f));
            if (drawn) go.Add<MeshRenderer>();
            return go;
        }
        // The wipers' hit area on the windshield is drawn by nothing.
        GameObject start = Control("Start", 1.5f, .1f, .6f), stop = Control("Stop", -1.5f, .1f, .6f), wheel = Control("Wheel", 0, -1.5f, 1.5f), wipers = Control("Wipers", 0, 1.5f, .8f, false);
        GameObject Part(string name, GameObject parent, float angle = 0) { GameObject go = Go(name, parent.transform); go.transform.localEulerAngles = V(0, 0, angle); return go; }
        GameObject Glass(string name) { return Part(name, body).Add<MeshRenderer>().gameObject; }
        c.busDrivingRef = wheel.Add<BusDriving>(d =>
        {
            d.bus = body; d.busEngineRef = e; d.splineWalker = walker; d.isPosLocked = true;
            d.steeringWheel = Part("WheelLit", wheel).Add<BusSteeringWheel>().gameObject; d.steeringShadowWheel = Part("WheelShadow", wheel).Add<BusSteeringWheel>().gameObject;
            d.center = Go("Center", bus.transform).transform; d.leftSide = Go("Left", bus.transform, -3).transform; d.rightSide = Go("Right", bus.transform, 3).transform;
        });
        // Both starter buttons share the engine and know each other's button; only Start is the
        // starter.
        start.Add<BusStarter>(s => { s.isStarter = true; s.thisButton = start; s.otherButton = stop; s.engineRef = e; });
        stop.Add<BusStarter>(s => { s.thisButton = stop; s.otherButton = start; s.engineRef = e; });
        var wiping = wipers.Add<FPSBusWipers>(w =>
        {
            w.enabled = false; w.wiperCollider = wipers.GetComponent<BoxCollider>(); w.bus = c; w.wiperSound = Clip();
            w.wiperLeft = Part("WiperLeft", wipers); w.wiperRight = Part("WiperRight", wipers);
        });
        e.busRef = c; e.startButton = start; e.stopButton = stop; e.splineWalker = walker; e.tutorialHand = Part("Hand", cam).Add<Animator>().gameObject;
        // Gauge markers rotated -100 and -150 degrees about z.
        e.needle = Part("Needle", cam); e.needleMaxAngle = Part("NeedleMax", cam, -100); e.needleBOOST = Part("NeedleBoost", cam, -150);
        c.engineRef = e; c.splineWalker = walker; c.busParent = body; c.busAnimator = body.Add<Animator>(); c.doorOpening = Clip();
        c.kidsNoise = Part("KidsNoise", bus).Add<AudioSource>(a => a.clip = Clip()); c.brakeSound = Part("Brake", bus).Add<AudioSource>(a => a.clip = Clip());
        c.rainMat = new Material(Shader.Find("Rain")); c.snowMat = new Material(Shader.Find("Snow"));
        c.dirtyWindshield = Glass("Windshield"); c.dirtyUpperPartWindshield = Glass("UpperWindshield"); c.leftWindows = Glass("LeftWindows"); c.rightWindows = Glass("RightWindows");
        c.snowParticles = Go("Snow", body.transform, active: false); c.rainParticles = Go("Rain", body.transform, active: false); c.raindropsParticles = Go("Drops", body.transform, active: false);
        c.progressBar = ui.Add<Slider>();
        bus.Add<BusCustomization>(b =>
        {
            b.isFpsBus = true; b.busDrivingRef = c.busDrivingRef; b.hullMeshes = new[] { Glass("Hull").GetComponent<MeshRenderer>() };
            b.busColors = new[] { new paintColors { mainColor = Color.yellow }, new paintColors { mainColor = Color.red } };
        });
        bus.Add<FPSBusSettings>(s =>
        {
            // The settings hold the same box collider and wiper collider already assigned
            // elsewhere.
            s.fpsBusRef = c; s.engineRef = e; s.boxColliderRef = bus.GetComponent<BoxCollider>(); s.windshieldColliderRef = wiping.wiperCollider; s.busWipersRef = wiping;
            s.audioSourceRef = bus.GetComponent<AudioSource>(); s.splineWalkerRef = walker; s.cameraRef = cam;
            s.wheel = c.busDrivingRef.steeringWheel.GetComponent<BusSteeringWheel>(); s.wheelShadow = c.busDrivingRef.steeringShadowWheel.GetComponent<BusSteeringWheel>();
        });
        Go("TouchInput").Add<MultiTouchInputManager>(m => m.support3DColliders = true);
        c.gameManager = Go("GameManager").Add<FPSBusGameManager>(g =>
        {
            // The game manager holds the end-screen prefab, as the end-screen tests expect.
            g.bus = c; g.uiEndGame = EndScreenScene.Prefab(); g.progressBarImage = Go("Goal", ui.transform).Add<Image>();
            g.sceneLoaderRef = EndScreenScene.Loader(bus, cam, ui, g.gameObject, null);
        });
        ui.Add<ProgressBarManager>(p =>
        {
            p.coinPrefab = Resources.Asset(Go("Coin")); p.successfulEventPinPrefab = Resources.Asset(Go("GoodPin")); p.unsuccessfulEventPinPrefab = Resources.Asset(Go("BadPin"));
            p.busHandle = Go("Handle", ui.transform); p.gameManagerRef = c.gameManager; p.coinTransform = coins.transform;
            p.coinParticles = coins.Add<ParticleSystem>(); p.coinText = Go("CoinText", ui.transform).Add<Text>();
        });
    }

    /// <summary>The "WheelsOnTheBusLevelSelection" scene: the level map canvas, its scroll list and the bus marker.</summary>
    public static void BuildLevelSelection()
    {
        // Registers the loading screen and sounds if they are not yet present, since the canvas's
        // buttons and loader use them.
        EndScreenScene.RegisterShared();
        GameObject cam = Go("Camera"), canvas = new GameObject("Canvas", typeof(RectTransform)), scroll = new GameObject("Scroll", typeof(RectTransform));
        GameObject content = new GameObject("Content", typeof(RectTransform)), button = Resources.Asset(new GameObject("LevelButton", typeof(RectTransform)));
        cam.tag = "MainCamera";
        canvas.Add<Canvas>(c => c.worldCamera = cam.Add<Camera>());
        scroll.transform.SetParent(canvas.transform, false);
        content.transform.SetParent(scroll.transform, false);
        // The template button is not interactable.
        button.Add<Button>(b => b.interactable = false);
        // The "Star" part starts inactive; "Open", "Lock" and "Number" start active.
        foreach (string part in new[] { "Open", "Lock", "Star", "Number" }) Go(part, button.transform, active: part != "Star");
        button.transform.Find("Number").gameObject.Add<Text>();
        canvas.Add<LevelSelectionManager>(m =>
        {
            m.currentNumberOfLevels = 20; m.levelSelectButtonPrefab = button; m.levelSelectButtonsParent = content.transform;
            m.busGO = Go("BusMarker", content.transform); m.scrollBlocker = Go("ScrollBlocker", canvas.transform, active: false);
            m.sceneLoader = EndScreenScene.Loader(); m.scrollRect = scroll.Add<ScrollRect>(); m.inAppPrefab = PurchasePopup.Prefab(); m.canvas = canvas;
        });
    }
}
