using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end-screen prefab (what the UIEndGame prefab holds) for a game manager's end-screen field,
/// and the shared pieces it and the main menu load: the display bus, the loading screen, sounds.
/// </summary>
static class EndScreenScene
{
    /// <summary>The prefab: a root with the end-screen canvas (UIEndGame) and its camera.</summary>
    public static GameObject Prefab()
    {
        GameObject prefab = null;
        EngineLoop.BuildScene(() => prefab = BuildPrefab());   // no lifecycle: it becomes an asset
        return prefab;
    }

    static GameObject BuildPrefab()
    {
        RegisterShared();
        var root = new GameObject("UIEndGame");
        var cam = Child(root, "EndGameCam").AddComponent<Camera>();
        cam.tag = "MainCamera";   // takes over from the scene's camera, which the callers turn off
        GameObject canvas = Child(root, "Canvas");
        canvas.AddComponent<Canvas>().worldCamera = cam;
        var end = canvas.AddComponent<UIEndGame>();
        end.animator = canvas.AddComponent<Animator>();
        end.endGameCam = cam;
        end.coinPrefab = CoinPrefab();
        end.busPrefab = BuildBus();
        end.coinParent = Child(canvas, "CoinParent").transform;
        end.coinTarget = Child(canvas, "CoinTarget").transform;
        end.coinTarget.position = new Vector3(4, 3, 0);
        end.busParent = Child(canvas, "BusParent").transform;
        end.coins = Child(canvas, "Coins").AddComponent<Text>();
        end.stopButton = IconButton(canvas, "StopButton");
        end.restartButton = IconButton(canvas, "RestartButton");
        end.calterelButton = IconButton(canvas, "NextGameButton");
        end.inAppButton = IconButton(canvas, "InAppButton").gameObject;
        end.inAppButton.GetComponent<Button>().onClick.AddPersistentListener(end, "ToggleInAppPopUp");
        end.nextGameLocked = Child(canvas, "NextGameLocked");
        end.retryGameLocked = Child(canvas, "RetryGameLocked");
        end.fpsNextLevel = Child(canvas, "FpsNextLevel").AddComponent<Text>();
        end.fpsNextLevel.gameObject.SetActive(false);
        end.arrowImage = Child(canvas, "Arrow");
        end.busFpsIcon = new Sprite { name = "busFpsIcon" };
        end.calterelBusIcon = new Sprite { name = "calterelBusIcon" };
        end.serviceStationIcon = new Sprite { name = "serviceStationIcon" };
        end.interactiveComptine = new Sprite { name = "interactiveComptine" };
        end.inAppPopupPrefab = PurchasePopup.Build();
        return Resources.Asset(root);
    }

    /// <summary>What a game scene holds for the end screen: the touch input manager it looks up.</summary>
    public static MultiTouchInputManager InputManager()
    {
        var input = Object.FindObjectOfType<MultiTouchInputManager>();
        return input != null ? input : new GameObject("MultiTouchInputManager").AddComponent<MultiTouchInputManager>();
    }

    /// <summary>A scene's SceneLoader (objects it disables on a load are given).</summary>
    public static SceneLoader Loader(params GameObject[] objectsToDisable)
    {
        var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        loader.objectsToDisable = objectsToDisable;
        return loader;
    }

    /// <summary>The 2D bus prefab (body, two wheel joints, engine sound, drag script).</summary>
    public static GameObject BusPrefab()
    {
        GameObject prefab = null;
        EngineLoop.BuildScene(() => prefab = BuildBus());
        return prefab;
    }

    static GameObject BuildBus()
    {
        var bus = new GameObject("CalterelBus");
        bus.AddComponent<Rigidbody2D>();
        bus.AddComponent<WheelJoint2D>();
        bus.AddComponent<WheelJoint2D>();
        Child(bus, "BusSound").AddComponent<AudioSource>();
        var drag = bus.AddComponent<DragableCalterelBus>();
        drag.rearWheel = Child(bus, "RearWheel");
        drag.frontWheel = Child(bus, "FrontWheel");
        return Resources.Asset(bus);
    }

    /// <summary>The loading screen and the sounds the menus play, registered once per test.</summary>
    public static void RegisterShared()
    {
        if (Resources.Load("UILoading/UILoading") != null) return;
        Resources.Register("UILoading/UILoading", new GameObject("UILoading", typeof(Canvas)));
        foreach (string clip in new[] { "sfx/ButtonClick", "sfx/Player_Win", "SFXAudio/CoinDrops" })
            Resources.Register(clip, AudioClip.Create(clip, 22050, 1, 44100, false));
    }

    static GameObject CoinPrefab()
    {
        var coin = new GameObject("Coin");
        var behaviour = coin.AddComponent<CoinBehaviour>();
        behaviour.coinGO = Child(coin, "CoinSprite");
        behaviour.coinGO.AddComponent<SpriteRenderer>();
        behaviour.shadow = Child(coin, "Shadow");
        behaviour.particles = Child(coin, "Particles").AddComponent<ParticleSystem>();
        behaviour.completeParticles = Child(coin, "CompleteParticles").AddComponent<ParticleSystem>();
        return Resources.Asset(coin);
    }

    static Button IconButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        Child(go, "Icon").AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
