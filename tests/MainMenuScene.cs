/*
 * Load prepares every asset the menu needs before the scene loads: the shared end-screen assets,
 * logo sprites for each language, and the bus and popup prefabs. The builder closure reuses those
 * same prefab instances on every load. Build wires UIMainMenu's fields and its persistent button
 * listeners. Tests then reach the parts through the public fields, Click and ButtonNamed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The "WheelsOnTheBusMainMenu" scene as its file holds it: camera, touch input, the menu canvas
/// (UIMainMenu, its buttons wired as in the scene, the locks, logos), the song, the bus stand with
/// its feedback button, the tree with birds, and the SceneLoader.
/// </summary>
class MainMenuScene
{
    public const string Name = "WheelsOnTheBusMainMenu";

    public UIMainMenu menu;
    public SceneLoader loader;
    public Transform busParent;
    public TreeBirds tree;
    public LogoChanger logo;

    /// <summary>Registers the scene (and empty scenes it opens), loads it, runs a frame.</summary>
    public static MainMenuScene Load()
    {
        var scene = new MainMenuScene();
        EndScreenScene.RegisterShared();
        // Registers 12 sprites, three logo parts in each of four languages, named like
        // Logo_wheels_fr.
        foreach (string lang in new[] { "en", "fr", "es", "zh" })
            foreach (string part in new[] { "wheels", "onthebus", "sing&play" })
                Resources.Register("Homepage/Images/Logo_" + part + "_" + lang, new Sprite());
        GameObject bus = EndScreenScene.BusPrefab();
        GameObject popup = PurchasePopup.Prefab();
        SceneManager.Register(Name, () => scene.Build(bus, popup));
        // Empty builders let the menu load these scenes without failing.
        foreach (string other in new[] { "WheelsOnTheBus", "WheelsOnTheBusLevelSelection", "CalterelBus" })
            SceneManager.Register(other, () => { });
        SceneManager.LoadScene(Name);
        EngineLoop.Frame();
        return scene;
    }

    void Build(GameObject busPrefab, GameObject popupPrefab)
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -10);
        // 2D collider support lets touches reach the bus stand and the tree, which only have
        // BoxCollider2D.
        new GameObject("MultiTouchInputManager").AddComponent<MultiTouchInputManager>().support2DColliders = true;

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>().worldCamera = cam;
        menu = canvas.AddComponent<UIMainMenu>();
        loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        menu.sceneLoader = loader;
        menu.busPrefab = busPrefab;
        menu.inAppPopupPrefab = popupPrefab;
        menu.buttonsAnimator = EndScreenScene.Child(canvas, "Buttons").AddComponent<Animator>();
        Button(canvas, "NurseryRhyme").onClick.AddPersistentListener(menu, "StartNurseryRhyme");
        Button(canvas, "LevelSelection").onClick.AddPersistentListener(loader, "OnButtonClicked", "WheelsOnTheBusLevelSelection");
        menu.calterelBtn = Button(canvas, "Calterel").gameObject;
        // The two listeners are added in this order, so the mode is set before the scene load is
        // requested.
        menu.calterelBtn.GetComponent<Button>().onClick.AddPersistentListener(loader, "SetCalterelBusMode", true);
        menu.calterelBtn.GetComponent<Button>().onClick.AddPersistentListener(loader, "OnButtonClicked", "CalterelBus");
        menu.serviceBtn = Button(canvas, "Service").gameObject;
        menu.customBtn = Button(canvas, "Custom").gameObject;
        menu.lockedCalterel = EndScreenScene.Child(menu.calterelBtn, "Locked");
        menu.lockedService = EndScreenScene.Child(menu.serviceBtn, "Locked");
        menu.lockedCustom = EndScreenScene.Child(menu.customBtn, "Locked");
        menu.unlockButton = Button(canvas, "Unlock").gameObject;
        menu.unlockButton.GetComponent<Button>().onClick.AddPersistentListener(menu, "ToggleInAppPopUp");
        Button restore = Button(canvas, "Restore");
        restore.onClick.AddPersistentListener(menu, "RestorePurchases");
        restore.gameObject.AddComponent<DisableForPlatform>().disableIfAndroid = true;   // the store restores by itself there
        Button mute = Button(canvas, "Mute");
        mute.onClick.AddPersistentListener(menu, "MuteUnMute");
        // The image starts with the mute sprite, and unmute is held apart from it, so a test can
        // tell the mute state by the sprite's name.
        menu.muteButtonImage = mute.gameObject.AddComponent<Image>();
        menu.muteButtonImage.sprite = new Sprite { name = "mute" };
        menu.unMuteSprite = new Sprite { name = "unmute" };
        logo = EndScreenScene.Child(canvas, "Logo").AddComponent<LogoChanger>();
        logo.wheels = EndScreenScene.Child(logo.gameObject, "Wheels").AddComponent<Image>();
        logo.onTheBus = EndScreenScene.Child(logo.gameObject, "OnTheBus").AddComponent<Image>();
        logo.singAndPlay = EndScreenScene.Child(logo.gameObject, "SingAndPlay").AddComponent<Image>();

        menu.wheelsOnTheBusSong = new GameObject("WheelsOnTheBusSong").AddComponent<AudioSource>();
        // One minute of stereo audio at 44100 Hz, set to loop.
        menu.wheelsOnTheBusSong.clip = AudioClip.Create("WheelsOnTheBus", 44100 * 60, 2, 44100, false);
        menu.wheelsOnTheBusSong.loop = true;

        // The bus stand, drawn over the tree.
        busParent = new GameObject("BusParent").transform;
        busParent.position = new Vector3(-2, -2, 0);
        // The stand's collider spans x from -4 to 0 and y from -3 to -1. The tree's spans x from
        // -1 to 3 and y from -3 to 1. They overlap where x is from -1 to 0 and y is from -3 to -1.
        busParent.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 2);
        busParent.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 5;
        var feedback = busParent.gameObject.AddComponent<GenericFeedbackButton>();
        feedback.audioClipPath = "sfx/ButtonClick";
        feedback.punchScale = new Vector3(0.1f, 0.1f, 0);
        feedback.duration = 1f;
        menu.busParent = busParent;

        tree = new GameObject("Tree").AddComponent<TreeBirds>();
        tree.transform.position = new Vector3(1, -1, 0);
        tree.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
        tree.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 1;
        tree.birds = new GameObject[3];
        tree.positions = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            tree.birds[i] = EndScreenScene.Child(tree.gameObject, "Bird" + i);
            tree.positions[i] = new GameObject("BirdTarget" + i).transform;
            // The bird targets are placed at (6,4), (7,4) and (8,4).
            tree.positions[i].position = new Vector3(6 + i, 4, 0);
        }
        // The loader switches off the canvas, the bus stand and the tree.
        loader.objectsToDisable = new[] { canvas, busParent.gameObject, tree.gameObject };
    }

    /// <summary>A click: the mouse held at the world point one frame, released the next.</summary>
    public static void Click(Vector3 worldPoint)
    {
        // The press and the release both happen at the same screen point.
        Vector3 screen = Camera.main.WorldToScreenPoint(worldPoint);
        Input.SetMouse(screen, true);
        EngineLoop.Frame();
        Input.SetMouse(screen, false);
        EngineLoop.Frame();
    }

    public Button ButtonNamed(string name)
    {
        // Finds only direct children of the canvas by name, so it reaches buttons such as Restore
        // or Mute but not ones nested deeper.
        return menu.transform.Find(name).GetComponent<Button>();
    }

    static Button Button(GameObject parent, string name)
    {
        return EndScreenScene.Child(parent, name).AddComponent<Button>();
    }
}
