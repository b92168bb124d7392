/*
 * Builds the CalterelBus scene in code, object by object, filling the component fields that the
 * game scripts read. Base makes the camera, the touch input manager and the bus with wheels,
 * seats, door slot, tutorial hand and the end-screen loader. Build adds the landscape generator
 * with its extrusions, rain controller and the prefabs it places. The piece builders are public so
 * a single test can place one stop, kid, school or event at a chosen spot. Prefab turns a built
 * object into a prefab reference through Resources.Asset.
 */
using System.Linq;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;

/// <summary>The "CalterelBus" scene and the prefabs its generator places, holding what the game's code looks up.</summary>
class CalterelBusScene
{
    /// <summary>
    /// Handles the tests use after loading: the camera for screen conversions, the bus and the
    /// landscape to drive and inspect.
    /// </summary>
    public Camera cam;
    public DragableCalterelBus bus;
    public GenerateLandscape land;

    /// <summary>
    /// One skeleton asset for every kid: the skins are the characters a kid can wear (the drop-zone
    /// test sets Boy, Girl and Teacher), and the slots include HeadSicknessSweat, which the ailment
    /// test reads back.
    /// </summary>
    static readonly SkeletonDataAsset kidSkins = new SkeletonDataAsset { skinNames = new[] { "Boy", "Girl", "Teacher", "BoyBack" },
        slotNames = "HeadScratch01 HeadScratch02 HeadSicknessColor HeadSicknessSweat HeadBump ForearmLBandage ForearmRBandage LegLBandage LegRBandage LegsSittingFrontBandageLeft LegsSittingFrontBandageRight".Split(' ') };

    /// <summary>Camera, touch input, scene loader and the bus; the scene opens as the menu opens it.</summary>
    public static CalterelBusScene Base(Vector3 busAt, Vector3 camAt, float camSize)
    {
        // Registered first so NameToLayer in Build can find the layer.
        LayerMask.Register("DragRestriction");
        var s = new CalterelBusScene();
        GameObject cam = Go("Main Camera", null, camAt);
        cam.tag = "MainCamera";
        s.cam = cam.AddComponent<Camera>();
        s.cam.orthographic = true;
        s.cam.orthographicSize = camSize;
        // Placed away from the play area; support2DColliders is on because every draggable piece
        // here has only 2D colliders.
        Go("MultiTouchInputManager", null, new Vector3(-100, 100)).AddComponent<MultiTouchInputManager>().support2DColliders = true;
        // The bus keeps the end-screen loader object as its sceneLoadRef.
        s.bus = Bus(busAt, EndScreenScene.Loader().gameObject);
        return s;
    }

    /// <summary>The whole scene: a 60-unit road of 7 nodes with a bump at node 3, one kid stop, rain, props, school.</summary>
    public static CalterelBusScene Build()
    {
        // The bus starts at (2, 1.5) and the camera is centred mid-road at x 30.
        CalterelBusScene s = Base(new Vector3(2, 1.5f), new Vector3(30, 5, -10), 20);
        GameObject land = Go("Landscape");
        land.layer = LayerMask.NameToLayer("DragRestriction");   // the ground can't take the bus
        var g = s.land = land.AddComponent<GenerateLandscape>();
        g.generateOnStart = true;
        // yMin equals yMax, so generated heights have no spread; the road test then reads node 3
        // at 0.8 and the rest at 0, and with chanceOfRain 100 finds the rain alpha at 1.
        g.length = 60; g.nodeNumber = 7; g.yMin = g.yMax = 0.8f; g.bumpDensity = 2; g.busStopNumber = 2; g.chanceOfRain = 100;
        g.treeDensity = g.grassDensity = g.cloudsDensity = 2;
        g.spline = land.AddComponent<Spline>();
        g.terrainCollider = land.AddComponent<PolygonCollider2D>();
        // All three extrusions share the landscape spline; the road test reads the road mesh's
        // vertex count.
        g.roadExtrusion = Extrude("Road", land, g.spline);
        g.groundExtrusion = Extrude("Ground", land, g.spline);
        g.fenceExtrusion = Extrude("Fence", land, g.spline);
        g.propsParent = Go("Props", land.transform).transform;
        g.rainSplashesParent = Go("RainSplashes", land.transform).transform;
        GameObject rain = Go("Rain");
        var rc = g.rainController = rain.AddComponent<RainController>();
        // Both rain edges are trigger boxes 1 wide and 80 high.
        rc.startCollider = Box(rain, 1, 80, true);
        rc.endCollider = Box(rain, 1, 80, true);
        rc.GroundRainSplashesGO = Go("GroundRainSplashes", rain.transform);
        // The splash and drop holders hang under the rain, the bus and the camera, so each moves
        // with its parent; leaving the rain switches RainDropsGO off.
        rc.BusRainSplashesGO = Go("BusRainSplashes", s.bus.transform);
        rc.RainDropsGO = Go("RainDrops", s.cam.transform);
        rc.rainFadeDuration = 0.5f;
        g.treePrefabs = new[] { Prefab(Go("Tree")) };
        g.grassPrefabs = new[] { Prefab(Go("Grass")) };
        g.cloudsPrefabs = new[] { Prefab(Go("Cloud")) };
        // Event prefabs are built by the same helpers the single-event tests use, at the origin,
        // so placed copies take their own positions.
        g.groundEventPrefabs = new[] { Prefab(Hen(Vector3.zero).gameObject), Prefab(Rabbit(Vector3.zero).gameObject) };
        g.skyEventPrefabs = new[] { Prefab(BirdCloud(Vector3.zero).gameObject), Prefab(Plane(Vector3.zero).gameObject) };
        g.busStopPrefab = Prefab(Go("BusStop"));
        g.crossWalkPrefab = Prefab(Go("CrossWalk"));
        g.rainSplashPrefab = Prefab(Go("RainSplash"));
        // Each stop prefab brings one waiting kid, so the full test finds exactly one
        // AvatarController.
        g.busStopKidsPrefab = Prefab(Stop(Vector3.zero));
        g.schoolPrefab = Prefab(School(Vector3.zero).gameObject);
        return s;
    }

    /// <summary>
    /// The bus has a 4 by 1.6 solid box on a rigidbody, two wheel joints and a sprite on sorting
    /// order 20, drawn above the props.
    /// </summary>
    static DragableCalterelBus Bus(Vector3 at, GameObject loader)
    {
        GameObject go = Go("Bus", null, at);
        go.AddComponent<SpriteRenderer>().sortingOrder = 20;
        go.AddComponent<Rigidbody2D>();
        Box(go, 4, 1.6f, false);
        go.AddComponent<Animator>();   // the doors
        go.AddComponent<WheelJoint2D>();
        go.AddComponent<WheelJoint2D>();
        var bus = go.AddComponent<DragableCalterelBus>();
        bus.hasRigidbody = true;
        bus.rearWheel = Go("RearWheel", go.transform, new Vector3(-1.3f, -0.8f));
        bus.frontWheel = Go("FrontWheel", go.transform, new Vector3(1.3f, -0.8f));
        bus.doorSlot = Go("DoorSlot", go.transform, new Vector3(1.2f, 0)).transform;
        // Seats run back from x 0.6 in steps of 0.8 (0.6, -0.2, -1.0); a boarding kid takes the
        // first and that seat leaves the list, leaving 2.
        for (int i = 0; i < 3; i++) bus.kidsBusSlots.Add(Go("Seat" + i, go.transform, new Vector3(0.6f - 0.8f * i, 0.2f)).transform);
        bus.busSound = Go("Engine", go.transform).AddComponent<AudioSource>();
        // The hand starts 3 above the bus and the swipe ends 6 further right.
        bus.tutoHand = Hand("BusTutoHand", null, at + Vector3.up * 3);
        bus.tutoHandEndSwipe = Go("SwipeEnd", null, at + new Vector3(6, 3)).transform;
        bus.sceneLoadRef = loader;
        // Parallax moves Hills; the events test expects them at half the bus's displacement, with
        // the opposite sign.
        go.AddComponent<Parallax>().hills = Go("Hills").transform;
        return bus;
    }

    /// <summary>A waiting kid: trigger, body, the bus door script, and its Spine character.</summary>
    public static AvatarController Kid(Transform parent, Vector3 local, GameObject hand)
    {
        // The 1 by 2 trigger box is what drop zones and the door script detect.
        GameObject kid = Go("Kid", parent, local);
        Box(kid, 1, 2, true);
        kid.AddComponent<Rigidbody2D>();
        var avatar = kid.AddComponent<AvatarController>();
        var door = kid.AddComponent<CalterelBusDoor>();
        // The door clips are 4410 samples at 44100 Hz, a tenth of a second each.
        door.doorOpen = AudioClip.Create("DoorOpen", 4410, 1, 44100, false);
        door.doorClose = AudioClip.Create("DoorClose", 4410, 1, 44100, false);
        door.tutoHand = hand;
        kid.AddComponent<RandomizeCharacterSkin>();
        GameObject spine = Go("SpineCharacter", kid.transform);
        spine.AddComponent<SkeletonAnimator>().skeletonDataAsset = kidSkins;
        spine.AddComponent<Animator>();
        // The separator starts disabled and goes to the z-order sorter; once a zone takes the kid,
        // the sorter is expected to be disabled.
        var separator = spine.AddComponent<SkeletonRenderSeparator>();
        separator.enabled = false;
        spine.AddComponent<AvatarZOrderSorter>().separator = separator;
        return avatar;
    }

    /// <summary>A bus stop with one waiting kid (1.2 above the road) and the tutorial hand shown over it.</summary>
    public static GameObject Stop(Vector3 at)
    {
        GameObject stop = Go("BusStopKids", null, at);
        // The hand is the stop's child, so a test finds the stop a refused kid returns to as
        // tutoHand's parent.
        Kid(stop.transform, new Vector3(0, 1.2f), Hand("KidsTutoHand", stop.transform, new Vector3(0, 3.5f)));
        return stop;
    }

    public static SchoolController School(Vector3 at)
    {
        GameObject go = Go("School", null, at);
        // The 1 by 4 trigger is raised by offset 2, so it spans from the school's base up to 4
        // above it.
        Box(go, 1, 4, true).offset = new Vector2(0, 2);
        var school = go.AddComponent<SchoolController>();
        // These points are local offsets: a school at x 4 puts busPosition at (2, 1.5), where the
        // no-kids test expects the bus.
        school.busDropPoint = Go("BusDrop", go.transform, new Vector3(-0.5f, 0.5f)).transform;
        school.pedXingPoint = Go("PedXing", go.transform, new Vector3(1.5f, 0.5f)).transform;
        school.schoolPoint = Go("Door", go.transform, new Vector3(4, 1)).transform;
        school.busPosition = Go("BusPosition", go.transform, new Vector3(-2, 1.5f)).transform;
        school.uiEndGamePrefab = EndScreenScene.Prefab();
        return school;
    }

    public static HenDisturb Hen(Vector3 at)
    {
        // The outer 1 by 4 trigger is switched off while the hen reacts; the hen child has its own
        // 1 by 1 solid box for taps, and HenDisturbClick points back to the event.
        GameObject go = Go("HenEvent", null, at);
        var hen = go.AddComponent<HenDisturb>();
        hen.triggerCollider = Box(go, 1, 4, true);
        hen.henGO = Go("Hen", go.transform);
        hen.henGO.AddComponent<SpriteRenderer>();
        Box(hen.henGO, 1, 1, false);
        hen.henAnimator = hen.henGO.AddComponent<Animator>();
        hen.henGO.AddComponent<HenDisturbClick>().henDisturdRef = hen;
        hen.particles = Go("Feathers", go.transform).AddComponent<ParticleSystem>();
        return hen;
    }

    public static RabbitHiding Rabbit(Vector3 at)
    {
        GameObject go = Go("RabbitEvent", null, at);
        var hiding = go.AddComponent<RabbitHiding>();
        hiding.triggerCollider = Box(go, 1, 4, true);
        // The rabbit sits 2.5 up with a 1 by 1 tappable box; the burrow is 2 to the right, and the
        // rabbit is expected to end 0.1 above it.
        hiding.rabbitGO = Go("Rabbit", go.transform, new Vector3(0, 2.5f));
        hiding.rabbitGO.AddComponent<SpriteRenderer>();
        Box(hiding.rabbitGO, 1, 1, false);
        hiding.rabbitAnimator = hiding.rabbitGO.AddComponent<Animator>();
        hiding.rabbitGO.AddComponent<RabbitClick>();
        hiding.rabbitGO.AddComponent<PlayRabbitSound>();
        hiding.target = Go("Burrow", go.transform, new Vector3(2, 0)).transform;
        return hiding;
    }

    public static CloudBirds BirdCloud(Vector3 at)
    {
        GameObject go = Go("BirdCloud", null, at);
        Box(go, 3, 2, true);
        var cloud = go.AddComponent<CloudBirds>();
        cloud.cloudRenderer = go.AddComponent<SpriteRenderer>();
        cloud.sprites = new[] { new Sprite { name = "Cloud1" }, new Sprite { name = "Cloud2" } };
        // The bird starts at local (0, 1), where it is expected back once its flight to (10, 10)
        // is over.
        cloud.birds = new[] { Go("Bird", go.transform, new Vector3(0, 1)) };
        cloud.positions = new[] { Go("BirdTarget", go.transform, new Vector3(10, 10)).transform };
        return cloud;
    }

    public static AirPlaneController Plane(Vector3 at)
    {
        GameObject go = Go("PlaneEvent", null, at);
        Box(go, 3, 3, true);
        var plane = go.AddComponent<AirPlaneController>();
        plane.airPlaneGO = Go("Plane", go.transform);
        // The target is 40 to the right; a tap shows the plane child, and it is hidden again after
        // its flight.
        plane.target = Go("PlaneTarget", go.transform, new Vector3(40, 0)).transform;
        return plane;
    }

    static GameObject Hand(string name, Transform parent, Vector3 at)
    {
        GameObject hand = Go(name, parent, at);
        hand.AddComponent<Animator>();
        hand.AddComponent<TutorialHand>().clickFinger = hand;
        // Every hand starts inactive and is its own clickFinger; the full test finds the bus hand
        // active once the scene runs.
        hand.SetActive(false);
        return hand;
    }

    static SplineExtrude Extrude(string name, GameObject land, Spline spline)
    {
        GameObject go = Go(name, land.transform);
        go.AddComponent<MeshRenderer>();
        var extrude = go.AddComponent<SplineExtrude>();
        extrude.spline = spline;
        // Each extrusion gets its own MeshFilter as mf, which holds the generated mesh.
        extrude.mf = go.AddComponent<MeshFilter>();
        return extrude;
    }

    public static GameObject Go(string name, Transform parent = null, Vector3 local = default(Vector3))
    {
        var go = new GameObject(name);
        // Parenting with worldPositionStays false before setting localPosition makes local an
        // offset from the parent, or a world position when the parent is null.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        return go;
    }

    public static BoxCollider2D Box(GameObject go, float w, float h, bool trigger)
    {
        // Each call adds another collider, so one object can carry several boxes.
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// The returned transform is what the generator's prefab fields take.
    /// </summary>
    static Transform Prefab(GameObject go) { return Resources.Asset(go).transform; }
}
