/*
 * Builds the ServiceStation scene's objects in code and ties them together with references in both
 * directions: bus and charger, charger and plug, pump and washer back to bus and plug. Load
 * registers Build under the scene name and then loads the scene, returning the instance whose
 * public fields Build fills in. Positions are set in local units through Go, so the layout is read
 * off the numbers: charger at (-6, 3), plug at (-6, 0), pump at (6, 3), washer at (0, -2.7).
 */
using UnityEngine;

/// <summary>The "ServiceStation" scene's objects (the host's part): the broken bus with its dirt meshes, tyres,
/// hatch and charge socket; the charger and its plug on a cord; the pump; the washer; the gauges.
/// An orthographic camera at z -10 looks at the plane z 0; touches go through the game's own input manager.</summary>
class ServiceStationScene
{
    /// <summary>
    /// Null until the scene manager runs Build through the callback registered in Load.
    /// </summary>
    public BusMaintenance bus;
    public ServiceStationController gauges;
    public ChargerController charger;
    public DraggablePlug plug;
    public PumpController pump;
    public PipeController washer;
    public GameObject socket;
    public SceneLoader sceneLoader;

    /// <summary>
    /// With uiEndGame left null, the bus gets a null end-screen reference.
    /// </summary>
    public static ServiceStationScene Load(GameObject uiEndGame = null)
    {
        var s = new ServiceStationScene();
        // The lambda captures the instance and the end-screen object; it is registered under the
        // same name before that name is loaded.
        UnityEngine.SceneManagement.SceneManager.Register("ServiceStation", () => s.Build(uiEndGame));
        UnityEngine.SceneManagement.SceneManager.LoadScene("ServiceStation");
        return s;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the given position local to the parent; with a
    /// null parent it is the world position.
    /// </summary>
    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// A minimal two-node spline, shared by the plug's cord and both pump hoses.
    /// </summary>
    static Spline TwoNodeSpline(GameObject go)
    {
        var spline = go.AddComponent<Spline>();
        spline.AddNode(new SplineNode(Vector3.zero, Vector3.right));
        spline.AddNode(new SplineNode(Vector3.up, Vector3.up * 2));
        return spline;
    }

    /// <summary>
    /// 4410 mono samples at 44100 Hz make a 0.1 s clip, not streamed.
    /// </summary>
    static AudioClip Clip(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

    void Build(GameObject uiEndGame)
    {
        var cam = Go("Main Camera", null, 0, 0, -10);
        cam.tag = "MainCamera";
        // Orthographic, so the screen point of a world position does not depend on its depth.
        cam.AddComponent<Camera>().orthographic = true;
        // Needed for touches to hit the 2D colliders of the plug, socket, charger, pump and
        // washer.
        Go("MultiTouchInputManager", null).AddComponent<MultiTouchInputManager>().support2DColliders = true;
        sceneLoader = Go("SceneLoader", null).AddComponent<SceneLoader>();
        // An empty array rather than null, so the loader has nothing to switch off.
        sceneLoader.objectsToDisable = new GameObject[0];

        // The bus: a 3D box for the water jet, a body for the wheel joints and the triggers of its 2D parts.
        var busGo = Go("Bus", null);
        // The 10×3×1 box is centred on the bus, so its front face lies at z -0.5, where the dirt
        // vertices sit.
        busGo.AddComponent<BoxCollider>().size = new Vector3(10, 3, 1);
        busGo.AddComponent<Rigidbody2D>();
        // Two wheel joints, one per tyre, whose motors the tests read.
        busGo.AddComponent<WheelJoint2D>();
        busGo.AddComponent<WheelJoint2D>();
        bus = busGo.AddComponent<BusMaintenance>();
        // Two dirt meshes side by side on the bus's face (z -0.5): vertices every 0.5 on three rows.
        bus.dirtMeshFilters = new MeshFilter[2];
        for (int m = 0; m < 2; m++)
        {
            var dirt = Go("Dirt" + m, busGo.transform);
            var mesh = new Mesh { name = "Dirt" };
            var vertices = new System.Collections.Generic.List<Vector3>();
            // For m 0 x runs -4 to 0 and for m 1 from 0 to 4, in steps of 0.5. The 0.01 margin
            // keeps the last column despite float drift. That gives 9 columns by 3 rows (y -0.5,
            // 0, 0.5), 27 vertices per mesh, with the x 0 column in both.
            for (float x = -4 + 4 * m; x <= 4 * m + 0.01f; x += 0.5f)
                for (float y = -0.5f; y <= 0.51f; y += 0.5f) vertices.Add(new Vector3(x, y, -0.5f));
            mesh.vertices = vertices.ToArray();
            mesh.colors = new Color[vertices.Count];
            for (int i = 0; i < mesh.colors.Length; i++) mesh.colors[i] = Color.white;
            (bus.dirtMeshFilters[m] = dirt.AddComponent<MeshFilter>()).sharedMesh = mesh;
            dirt.AddComponent<MeshRenderer>();
        }
        bus.tiresRenderer = new SkinnedMeshRenderer[2];
        bus.tireColliders = new CircleCollider2D[2];
        for (int t = 0; t < 2; t++)
        {
            // Tyres sit at x -3 and 3, half the bus height below its centre.
            var tyre = Go("Tyre" + t, busGo.transform, t == 0 ? -3 : 3, -1.5f);
            bus.tiresRenderer[t] = tyre.AddComponent<SkinnedMeshRenderer>();
            bus.tireColliders[t] = tyre.AddComponent<CircleCollider2D>();
        }
        bus.hatchCapGo = Go("HatchCap", busGo.transform, 3, 1);
        bus.reflectGO = Go("Reflect", busGo.transform);
        bus.reflectRenderer = bus.reflectGO.AddComponent<MeshRenderer>();
        Go("Sparkles", bus.reflectGO.transform).AddComponent<ParticleSystem>();
        // Deactivating the reflection also hides its Sparkles child until it is switched on.
        bus.reflectGO.SetActive(false);
        socket = Go("ChargeSocket", busGo.transform, 3, 0.5f);
        socket.AddComponent<BusChargeSocket>();
        // The socket is a 0.5 square target at (3, 0.5) on the bus, just below the hatch cap.
        socket.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        bus.uiEndGameRef = uiEndGame;
        bus.sceneLoaderRef = sceneLoader;

        // The charger, its level bar, unplugged icon and wire.
        var chargerGo = Go("Charger", null, -6, 3);
        chargerGo.AddComponent<BoxCollider2D>();
        charger = chargerGo.AddComponent<ChargerController>();
        charger.animator = chargerGo.AddComponent<Animator>();
        charger.chargeSound = Clip("charge");
        charger.chargeLevelTransform = Go("ChargeLevel", chargerGo.transform).transform;
        charger.unpluggedIconGO = Go("Unplugged", chargerGo.transform);
        var wire = Go("Wire", chargerGo.transform);
        charger.animateWire = wire.AddComponent<AnimateWire>();
        charger.animateWire.wireRenderer = wire.AddComponent<MeshRenderer>();
        charger.boltEffectPrefab = Resources.Asset(new GameObject("Bolt"));
        charger.busMaintenance = bus;
        bus.chargerRef = charger;

        // The plug at the end of its cord (a spline from the charger, extruded into a mesh).
        var plugGo = Go("Plug", null, -6, 0);
        plugGo.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        plugGo.AddComponent<ColliderContainer>();
        // Kinematic, so the body is not moved by gravity or forces, only by whatever sets its
        // position.
        plugGo.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        plug = plugGo.AddComponent<DraggablePlug>();
        plug.plugSprite = Go("PlugSprite", plugGo.transform).transform;
        plug.plugSpriteRenderer = plug.plugSprite.gameObject.AddComponent<SpriteRenderer>();
        plug.plugOffSprite = new Sprite { name = "plugOff" };
        plug.plugInSprite = new Sprite { name = "plugIn" };
        // The wire root and cord are children of the charger, not the plug, so the cord stays
        // anchored at the charger while the plug moves.
        plug.wireRoot = Go("WireRoot", chargerGo.transform).transform;
        var cord = Go("Cord", chargerGo.transform);
        plug.wireTransform = cord.transform;
        plug.spline = TwoNodeSpline(cord);
        plug.splineExtrude = cord.AddComponent<SplineExtrude>();
        // Two shape vertices 0.1 apart on x give the extruded cord its cross-section.
        plug.splineExtrude.ShapeVertices.Add(new SplineExtrude.Vertex(new Vector2(0.05f, 0), Vector2.right, 0));
        plug.splineExtrude.ShapeVertices.Add(new SplineExtrude.Vertex(new Vector2(-0.05f, 0), Vector2.left, 1));
        plug.chargerController = charger;
        plug.busMaintenance = bus;
        charger.draggablePlug = plug;

        // The pump and the air running along its two hoses.
        var pumpGo = Go("Pump", null, 6, 3);
        pumpGo.AddComponent<BoxCollider2D>();
        pump = pumpGo.AddComponent<PumpController>();
        pump.animator = pumpGo.AddComponent<Animator>();
        pump.pumpSound = Clip("pump");
        pump.animateInflations = new AnimateInflation[2];
        // Each hose gets its own spline and an AnimateInflation moving an Air child.
        for (int h = 0; h < 2; h++)
        {
            var hose = Go("Hose" + h, pumpGo.transform);
            TwoNodeSpline(hose);
            pump.animateInflations[h] = hose.AddComponent<AnimateInflation>();
            pump.animateInflations[h].inflation = Go("Air", hose.transform).transform;
        }
        pump.busMaintenance = bus;
        pump.draggablePlug = plug;
        charger.pumpRef = pump;

        // The washer on its line under the bus; its jet points into the scene from the bus's middle height.
        var washerGo = Go("Washer", null, 0, -2.7f);
        washerGo.AddComponent<BoxCollider2D>();
        washerGo.AddComponent<AudioSource>().clip = Clip("water");
        washer = washerGo.AddComponent<PipeController>();
        washer.trajectory = Go("Trajectory", washerGo.transform, 0, 2.7f).transform;
        washer.jet = Go("Jet", washerGo.transform).transform;
        // The splash is left at the scene root, so it does not follow the washer when it moves.
        washer.splash = Go("Splash", null).transform;
        washer.waterJet = Go("WaterJet", washerGo.transform).transform;
        Go("JetMesh", washer.waterJet).AddComponent<MeshRenderer>();
        washer.waterSplashParticles = Go("Splashes", washerGo.transform).AddComponent<ParticleSystem>();
        washer.busMaintenance = bus;
        washer.draggablePlug = plug;

        // The three gauges and their full effects.
        gauges = Go("Gauges", null).AddComponent<ServiceStationController>();
        // Bare RectTransforms at the scene root stand in for the gauge fills, whose x scale the
        // tests read.
        RectTransform Fill(string n) { return new GameObject(n, typeof(RectTransform)).GetComponent<RectTransform>(); }
        // Each gauge's effects are a single inactive child in a one-element array.
        GameObject[] Fx(string n) { var fx = Go(n, gauges.transform); fx.SetActive(false); return new[] { fx }; }
        gauges.ElectricGaugeFill = Fill("ElectricFill");
        gauges.WaterGaugeFill = Fill("WaterFill");
        gauges.AirGaugeFill = Fill("AirFill");
        gauges.ElectricGaugeFXs = Fx("ElectricFX");
        gauges.WaterGaugeFXs = Fx("WaterFX");
        gauges.AirGaugeFXs = Fx("AirFX");
    }
}
