/*
 * Builds the customisation screens in code for the tests. RegisterAssets registers the art and
 * prefabs under path keys, then registers two scene builders with the scene manager. Loading
 * "Customization" runs Build, which wires one Customization component to a 2D bus with sticker
 * zones, a paint cannon with its handle, the FPS cockpit bus, and a canvas holding 2D section
 * buttons and 3D cockpit buttons. Loading the main menu builds only a camera and the two buses,
 * with no Customization. Each builder stores its result in the static Current, and Items files
 * every button list in `buttons` under its method name so tests can press them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Host's part: the "Customization" scene (2D bus with its sticker zones, paint cannon,
/// 2D and 3D item buttons), the 2D bus prefab and the FPS cockpit that other screens show, and
/// the art and prefabs the game loads by path.
/// </summary>
class CustomizationScene
{
    /// <summary>
    /// Coin price given to every item button; tests compare the starting balance against it to
    /// decide whether a purchase goes through.
    /// </summary>
    public const int Price = 20;
    /// <summary>
    /// Eight palettes whose channels step with i/8, so each index yields different colours and a
    /// test can tell which palette was applied; for i = 3, mainColor is (0.375, 0.1, 0.2).
    /// </summary>
    public static readonly paintColors[] Colors = Enumerable.Range(0, 8).Select(i => new paintColors
    {
        mainColor = new Color(i / 8f, 0.1f, 0.2f), secondaryColor = new Color(0.3f, i / 8f, 0.4f), windows = new Color(0.5f, 0.5f, i / 8f),
        doorLines = new Color(i / 8f, i / 8f, 0.6f), sideLine = new Color(0.7f, i / 8f, i / 8f), busUnder = new Color(i / 8f, 0.8f, i / 8f)
    }).ToArray();

    public Customization custom;
    public BusCustomization bus2D, fpsBus;
    public PaintCanonController canon;
    public GarageCanonGrabber handle;
    public Button toggle, nextSection, home;
    public GameObject rightArrow;
    /// <summary>
    /// Item buttons keyed by the Customization method they call, such as "PaintBus"; Items
    /// overwrites the entry when the same method is built again.
    /// </summary>
    public Dictionary<string, List<GameObject>> buttons = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// SetParent with worldPositionStays false, then localPosition, so pos is always relative to
    /// the parent, or world-space when there is no parent; it defaults to the origin.
    /// </summary>
    public static GameObject Go(string name, Transform parent = null, Vector3 pos = default(Vector3))
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go;
    }

    /// <summary>
    /// Must run before any scene load, since it also registers the scene builders. The counts match
    /// the buttons Build makes: 8 tires, 8 stickers, 7 steering wheels, 3 bobble heads and 3
    /// decorations, each keyed by index.
    /// </summary>
    public static void RegisterAssets()
    {
        for (int i = 0; i < 8; i++)
        {
            Resources.Register("Tires/Wheel_" + i, new Texture2D());
            // Sticker prefab: drawn above the bus parts through sortingOrder 10, with a 0.5 by 0.5
            // collider to grab it and its drag behaviour left disabled.
            var sticker = new GameObject("Sticker" + i);
            sticker.AddComponent<SpriteRenderer>().sortingOrder = 10;
            sticker.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            sticker.AddComponent<DragableStickers>().enabled = false;
            Resources.Register("Stickers/Sticker" + i, sticker);
        }
        for (int i = 0; i < 7; i++)
            foreach (string part in new[] { "Horn", "WheelLit", "WheelShadow" })
                Resources.Register("SteeringWheel" + i + "/" + part, new GameObject(part + i));
        for (int i = 0; i < 3; i++)
        {
            Resources.Register("BobbleHeads/Figurine" + i, new GameObject("Figurine" + i));
            Resources.Register("Decorations/Decoration" + i, new GameObject("Decoration" + i));
        }
        Resources.Register("UILoading/UILoading", new GameObject("UILoading"));
        RegisterScenes();
    }

    static void RegisterScenes()
    {
        // The full scene; its builder also sets Current, which Load in the tests reads back after
        // one frame.
        UnityEngine.SceneManagement.SceneManager.Register("Customization", () => Current = Build());
        // Another screen showing the kid's bus (as the main menu and the FPS level do).
        UnityEngine.SceneManagement.SceneManager.Register("WheelsOnTheBusMainMenu", () =>
        {
            // The main menu gets no Customization, so its FPS bus is given null; it only shows the
            // saved look.
            Camera();
            Current = new CustomizationScene { bus2D = Bus2D(), fpsBus = FpsBus(null) };
        });
    }

    public static CustomizationScene Current;

    static void Camera()
    {
        // Placed at z = -10 and tagged so Camera.main finds it; the tests read its orthographic
        // flag to tell the 2D view from the 3D view.
        var cam = Go("Main Camera", null, new Vector3(0, 0, -10));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().orthographic = true;
    }

    /// <summary>The 2D bus prefab: painted parts, wheels, a door, kept still by its scene.</summary>
    public static BusCustomization Bus2D()
    {
        var bus = Go("Bus2D");
        bus.AddComponent<Rigidbody2D>();
        bus.AddComponent<AudioSource>();
        bus.AddComponent<DragableCalterelBus>();
        var bc = bus.AddComponent<BusCustomization>();
        bc.busColors = Colors;
        // Each painted part is a child SpriteRenderer, and each colour array holds exactly one of
        // them.
        SpriteRenderer Part(string n) { return Go(n, bus.transform).AddComponent<SpriteRenderer>(); }
        bc.primaryHullcolor = new[] { Part("Hull") };
        bc.secondaryHullcolor = new[] { Part("Roof") };
        bc.doorLines = new[] { Part("DoorLine") };
        bc.windows = new[] { Part("Window") };
        bc.sideLine = Part("SideLine");
        bc.underBusLine = Part("Under");
        bc.wheelRenderers = new[] { Go("WheelFront", bus.transform), Go("WheelBack", bus.transform) };
        foreach (GameObject w in bc.wheelRenderers) w.AddComponent<SkinnedMeshRenderer>();
        // The door sits at local (2, 0, 0), the same spot as the Door sticker zone. A sticker
        // dropped at world (2.1, 0.5) on a bus at the origin therefore ends at door-local (0.1,
        // 0.5).
        bc.busDoor = Go("Door", bus.transform, new Vector3(2, 0, 0));
        return bc;
    }

    /// <summary>The FPS bus: hull meshes and the cockpit parts.</summary>
    public static BusCustomization FpsBus(Customization custom)
    {
        // Placed 20 units below the 2D bus, out of its way.
        var bus = Go("FpsBus", null, new Vector3(0, -20, 0));
        var bc = bus.AddComponent<BusCustomization>();
        bc.isFpsBus = true;
        bc.customizationGO = custom;
        bc.busColors = Colors;
        bc.hullMeshes = new[] { Go("Hull3D", bus.transform).AddComponent<MeshRenderer>() };
        bc.hornGameObject = Go("Horn", bus.transform);
        bc.wheelLit = Go("WheelLit", bus.transform);
        bc.wheelShadow = Go("WheelShadow", bus.transform);
        bc.bobbleHeadPosition = Go("BobblePos", bus.transform).transform;
        bc.decorationPosition = Go("DecorationPos", bus.transform).transform;
        // The driving component starts disabled. Its steering wheel references are the same
        // objects as the bus's wheelLit and wheelShadow.
        bc.busDrivingRef = Go("Driving", bus.transform).AddComponent<BusDriving>();
        bc.busDrivingRef.steeringWheel = bc.wheelLit;
        bc.busDrivingRef.steeringShadowWheel = bc.wheelShadow;
        bc.busDrivingRef.enabled = false;
        return bc;
    }

    static Image Img(string name, Transform parent) { return Go(name, parent).AddComponent<Image>(); }

    /// <summary>
    /// A null arg registers the no-argument listener; otherwise arg is passed to the method on each
    /// click.
    /// </summary>
    static Button Btn(string name, Transform parent, Object target, string method, object arg = null)
    {
        var b = Go(name, parent).AddComponent<Button>();
        if (arg == null) b.onClick.AddPersistentListener(target, method);
        else b.onClick.AddPersistentListener(target, method, arg);
        return b;
    }

    /// <summary>
    /// Needs custom to be set first, because every button targets it. Button i calls method(i) and
    /// carries an unlockable with index i, the shared price, and Price and Lock child images. drag
    /// adds an EventTrigger, which is used for the cockpit items that sit inside the scroll view.
    /// </summary>
    List<GameObject> Items(string method, Transform parent, int count, bool drag = false)
    {
        var list = new List<GameObject>();
        for (int i = 0; i < count; i++)
        {
            GameObject b = Btn(method + i, parent, custom, method, i).gameObject;
            b.AddComponent<Animator>();
            if (drag) b.AddComponent<EventTrigger>();
            var u = b.AddComponent<UnlockableObject>();
            u.objectIndex = i;
            u.objectPrice = Price;
            u.priceTab = Img("Price", b.transform).gameObject;
            u.lockMask = Img("Lock", b.transform).gameObject;
            list.Add(b);
        }
        return buttons[method] = list;
    }

    static CustomizationScene Build()
    {
        var s = new CustomizationScene();
        // The Customization component is created first, because Items and several buttons target
        // it.
        var c = s.custom = Go("Customization").AddComponent<Customization>();
        var section = c.gameObject.AddComponent<ChangeSection>();
        Camera();
        Go("EventSystem").AddComponent<EventSystem>();
        Go("InputManager").AddComponent<MultiTouchInputManager>().support2DColliders = true;

        // The Customization shares the 2D bus's renderer arrays, door and wheels rather than
        // holding its own.
        var bc = s.bus2D = Bus2D();
        c.bus2D = bc.gameObject;
        c.busColors = Colors;
        c.primaryHullcolor = bc.primaryHullcolor; c.secondaryHullcolor = bc.secondaryHullcolor;
        c.doorLines = bc.doorLines; c.windows = bc.windows; c.sideLine = bc.sideLine; c.underBusLine = bc.underBusLine;
        c.busWheels = bc.wheelRenderers;
        c.busDoor = bc.busDoor;
        c.stickersColliders = Go("StickerZones", bc.transform);
        // Body covers x from -2 to 1 and y from -1 to 1, and Door covers x from 1.5 to 2.5. A drop
        // at (-1.5, 0.5) lands on the body, while (0, 4) falls outside both zones.
        var body = Go("Body", c.stickersColliders.transform, new Vector3(-0.5f, 0, 0)).AddComponent<BoxCollider2D>();
        body.size = new Vector2(3, 2);
        var door = Go("Door", c.stickersColliders.transform, new Vector3(2, 0, 0)).AddComponent<BoxCollider2D>();
        door.size = new Vector2(1, 2);
        c.stickersCollider = new List<BoxCollider2D> { body, door };
        // Starts hidden.
        c.stickersColliders.SetActive(false);

        s.canon = c.paintCanon = Go("PaintCanon", null, new Vector3(-5, 3, 0)).AddComponent<PaintCanonController>();
        s.canon.paintCannonAnimator = s.canon.gameObject.AddComponent<Animator>();
        s.canon.cannonPipe = Img("Pipe", s.canon.transform);
        var fumes = Go("Fumes", s.canon.transform).AddComponent<ParticleSystem>();
        var main = fumes.main;
        // Fumes do not start on their own, so isPlaying shows that the cannon has actually fired.
        main.playOnAwake = false;
        s.canon.paintFumes.Add(fumes);
        // A 4410-sample mono clip at 44100 Hz, which lasts 0.1 s.
        s.canon.spraySound = AudioClip.Create("spray", 4410, 1, 44100, false);
        // The handle sits at local (1, 0) on the cannon at (-5, 3), so at world (-4, 3). It drives
        // the same animator as the cannon.
        s.handle = Go("CanonHandle", s.canon.transform, new Vector3(1, 0, 0)).AddComponent<GarageCanonGrabber>();
        s.handle.gameObject.AddComponent<BoxCollider2D>();
        s.handle.gameObject.AddComponent<SpriteRenderer>();
        s.handle.canonControllerRef = s.canon;
        s.handle.customizationController = c;
        s.handle.animator = s.canon.paintCannonAnimator;

        // The 3D cockpit: the FPS bus, its driving buttons hidden here.
        s.fpsBus = FpsBus(c);
        // The cockpit parts are copied from the FPS bus so that Customization can swap them.
        c.bus = s.fpsBus.gameObject;
        c.busCam = Go("BusCam", c.bus.transform);
        c.busDrivingRef = s.fpsBus.busDrivingRef;
        c.hornGameObject = s.fpsBus.hornGameObject; c.wheelLit = s.fpsBus.wheelLit; c.wheelShadow = s.fpsBus.wheelShadow;
        c.bobbleHeadPosition = s.fpsBus.bobbleHeadPosition; c.decorationPosition = s.fpsBus.decorationPosition;

        Transform canvas = Go("Canvas").AddComponent<Canvas>().transform;
        c.mainCanvas = canvas.gameObject;
        var coins = Go("Coins", canvas);
        c.currencyText = Go("CoinCount", coins.transform).AddComponent<Text>();
        c.coinStartPos = coins.transform;
        c.coinPrefab = Resources.Asset(new GameObject("Coin"));
        s.toggle = Btn("Toggle2D3D", canvas, c, "Toggle2dTo3dUI");
        c.toggleBtnImage = Img("Icon", s.toggle.transform);
        c.outsideBusIcon = new Sprite { name = "outside" };
        c.insideBusIcon = new Sprite { name = "inside" };
        var loader = Go("SceneLoader").AddComponent<SceneLoader>();
        // The canvas is disabled while the loader switches scenes.
        loader.objectsToDisable = new[] { canvas.gameObject };
        s.home = Btn("Home", canvas, loader, "OnButtonClicked", "WheelsOnTheBusMainMenu");

        var ui2D = Go("UI2D", canvas);
        var ui3D = Go("UI3D", canvas);
        // The 3D controls start hidden; only the 2D set is visible on entry.
        ui3D.SetActive(false);
        c.uiToActivate3D = new[] { ui3D };
        s.nextSection = Btn("NextSection", ui2D.transform, section, "NextScroll");
        section.paintScroll = Go("PaintScroll", ui2D.transform);
        section.tireScroll = Go("TireScroll", ui2D.transform);
        section.stickerScroll = Go("StickerScroll", ui2D.transform);
        // Paint is the first section shown; NextSection moves on to tires and then stickers.
        section.tireScroll.SetActive(false);
        section.stickerScroll.SetActive(false);
        c.TwoDScrolls = new[] { section.paintScroll, section.tireScroll, section.stickerScroll };
        // Back in 2D the paint section shows again (the section ring restarts from it).
        c.uiToActivate2D = new[] { ui2D, section.paintScroll };
        c.paintButtons = s.Items("PaintBus", section.paintScroll.transform, 8);
        c.tireButtons = s.Items("ChangeTire", section.tireScroll.transform, 8);
        c.stickerButtons = s.Items("BuySticker", section.stickerScroll.transform, 8);

        c.startButton = Go("Start", ui3D.transform);
        c.stopButton = Go("Stop", ui3D.transform);
        c.threeDScrollRect = Go("Scroll3D", ui3D.transform).AddComponent<ScrollRect>();
        // The viewport is 400 wide and the content 1200, so the scrollable range is 800. With a
        // left-middle pivot at x = -200, the content's left edge meets the view's left edge, which
        // is normalized position 0.
        var view = (RectTransform)c.threeDScrollRect.gameObject.AddComponent<RectTransform>();
        view.sizeDelta = new Vector2(400, 100);
        var items3D = (RectTransform)Go("Content", view).AddComponent<RectTransform>();
        items3D.sizeDelta = new Vector2(1200, 100);
        items3D.pivot = new Vector2(0, 0.5f);
        items3D.localPosition = new Vector3(-200, 0, 0);
        c.threeDScrollRect.content = items3D;
        s.rightArrow = Go("RightArrow", ui3D.transform).AddComponent<ScrollArrow>().gameObject;
        // All 13 cockpit buttons share one scrolling content, in the order steering wheels, bobble
        // heads, decorations.
        c.steeringButtons = s.Items("ChangeSteeringWheel", items3D, 7, true);
        c.bobbleButtons = s.Items("ChangeBobbleHead", items3D, 3, true);
        c.hangingButtons = s.Items("ChangeDecoration", items3D, 3, true);
        return s;
    }
}
