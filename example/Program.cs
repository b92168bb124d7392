// The start: does the host's part for the main menu ("WheelsOnTheBusMainMenu") as Unity would
// with the scene file, then plays it as a player would and prints what the game did.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the main menu the way a player would, with no scene file: it registers the assets and
/// scene builders the game loads, drives frames through EngineLoop and prints what the game's own
/// objects report.
/// </summary>
static class Program
{
    static UIMainMenu menu;

    static void Main()
    {
        // A new GUID folder each run means no user file or saved state exists yet, so the game
        // sees a first launch.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "busgame-example", Guid.NewGuid().ToString("N"));
        Console.WriteLine("Data folder: " + Application.persistentDataPath);

        // Prefabs and placeholder art the menu loads.
        Resources.Register("UILoading/UILoading", new GameObject("UILoading", typeof(Canvas)));
        // At 44100 Hz and one channel, 11025 samples make a quarter-second click.
        Resources.Register("sfx/ButtonClick", AudioClip.Create("ButtonClick", 11025, 1, 44100, false));
        // The three logo parts times the four languages register 12 sprites under
        // Homepage/Images/Logo_part_lang.
        foreach (string part in new[] { "wheels", "onthebus", "sing&play" })
            foreach (string lang in new[] { "en", "fr", "es", "zh" })
                Resources.Register("Homepage/Images/Logo_" + part + "_" + lang, new Sprite());
        GameObject busPrefab = null, popupPrefab = null;
        // The prefabs are built inside the engine's build step, and the kept objects are captured
        // by the lambda registered for the menu scene below.
        EngineLoop.BuildScene(() => { busPrefab = Resources.Asset(BusPrefab()); popupPrefab = Resources.Asset(PopupPrefab()); });

        // Loading the scene runs BuildMainMenu, which stands in for the scene file's objects.
        SceneManager.Register("WheelsOnTheBusMainMenu", () => BuildMainMenu(busPrefab, popupPrefab));
        // The gameplay scene builds nothing, so the nursery-rhyme step only shows which scene
        // became active.
        SceneManager.Register("WheelsOnTheBus", () => { });
        SceneManager.LoadScene("WheelsOnTheBusMainMenu");
        EngineLoop.Run(0.5f);

        KidData kid = AccountManager.Instance.CurrentKid;
        Console.WriteLine("Kid: " + kid.firstname + " (first launch), lists padded to " + kid.state.kidUnlockedStickers.Count
            + " stickers, " + kid.state.kidUnlockedPaintList.Count + " paints, " + kid.state.fullyCompletedLevels.Count + " levels");
        // The bus under BusStand shows which prefab the menu placed there.
        Console.WriteLine("Bus shown: " + menu.busParent.GetChild(0).name);
        PrintLocks();

        // The purchase button: the popup opens with the store's price; buy, the grown-up gate, the store's answer.
        Press(menu.unlockButton);
        EngineLoop.Frame();
        // The popup is found by the name Unity gives an instantiated copy of the "InAppPopup"
        // prefab.
        GameObject popup = GameObject.Find("InAppPopup(Clone)");
        Console.WriteLine("Purchase popup open, price: " + popup.GetComponent<IapManager>().priceText.text);
        Press(popup.transform.Find("Buy").gameObject);
        Transform gate = popup.transform.Find("AgeGate");
        Console.WriteLine("Buy: age gate " + (gate.gameObject.activeSelf ? "open" : "closed"));
        // Types the year 35 years back, digit by digit, so AgeVerification.Validate computes an
        // age of 35, within 18 to 100; a four-digit year fits the keypad's four-digit limit.
        foreach (char digit in (DateTime.Now.Year - 35).ToString()) Press(gate.Find("Digit" + digit).gameObject);
        Press(gate.Find("Validate").gameObject);
        // Gives the store's asynchronous answer time to arrive and be handled.
        EngineLoop.Run(1.5f);
        // The purchase counts as paid only when PlayerPrefs "IAP" holds this device's hash, the
        // same test the screens use.
        bool paid = PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash();
        bool message = popup.GetComponent<IapManager>().badConnectionMessage.activeSelf;
        Console.WriteLine("Store answer: " + (paid ? "bought" : "not bought, the store here doesn't sell")
            + (message ? "; the popup shows its connection message" : ""));
        PrintLocks();

        // The nursery-rhyme button: first play, spectator mode; SceneLoader loads the scene after its delays.
        Press(menu.transform.Find("NurseryRhyme").gameObject);
        EngineLoop.Run(0.5f);
        Console.WriteLine("Nursery rhyme: spectator mode " + ClassroomAvatarSave.Instance.isSpectatorMode
            + ", scene loaded: " + SceneManager.GetActiveScene().name);
        // Exceptions the game raised are collected rather than thrown, so the run reaches this
        // point and lists them.
        foreach (Exception e in Debug.exceptions) Console.WriteLine("Game exception: " + e.Message);
    }

    static void PrintLocks()
    {
        Console.WriteLine("Paid modes: Calterel " + Lock(menu.calterelBtn, menu.lockedCalterel) + ", service " + Lock(menu.serviceBtn, menu.lockedService)
            + ", customization " + Lock(menu.customBtn, menu.lockedCustom));
    }

    static string Lock(GameObject button, GameObject locked)
    {
        // A mode reads "locked" while its Locked child is active; the extra note shows when the
        // button itself is also disabled.
        return (locked.activeSelf ? "locked" : "unlocked") + (button.GetComponent<Button>().interactable ? "" : " (not interactable)");
    }

    static void Press(GameObject go)
    {
        go.GetComponent<Button>().Press();
    }

    static void BuildMainMenu(GameObject busPrefab, GameObject popupPrefab)
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        // The MainCamera tag is what lets Camera.main find this camera.
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -10);
        // 2D collider support lets touches reach the BoxCollider2D on the bus stand.
        new GameObject("MultiTouchInputManager").AddComponent<MultiTouchInputManager>().support2DColliders = true;

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>().worldCamera = cam;
        menu = canvas.AddComponent<UIMainMenu>();
        menu.sceneLoader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        menu.busPrefab = busPrefab;
        menu.inAppPopupPrefab = popupPrefab;
        menu.buttonsAnimator = Child(canvas, "Buttons").AddComponent<Animator>();
        // Listeners are wired by method name, as the scene file's persistent listeners would be.
        Button(canvas, "NurseryRhyme").onClick.AddPersistentListener(menu, "StartNurseryRhyme");
        menu.calterelBtn = Button(canvas, "Calterel").gameObject;
        menu.serviceBtn = Button(canvas, "Service").gameObject;
        menu.customBtn = Button(canvas, "Custom").gameObject;
        menu.lockedCalterel = Child(menu.calterelBtn, "Locked");
        menu.lockedService = Child(menu.serviceBtn, "Locked");
        menu.lockedCustom = Child(menu.customBtn, "Locked");
        menu.unlockButton = Button(canvas, "Unlock").gameObject;
        menu.unlockButton.GetComponent<Button>().onClick.AddPersistentListener(menu, "ToggleInAppPopUp");
        menu.muteButtonImage = Child(canvas, "Mute").AddComponent<Image>();
        menu.unMuteSprite = new Sprite();
        var logo = Child(canvas, "Logo").AddComponent<LogoChanger>();
        logo.wheels = Child(logo.gameObject, "Wheels").AddComponent<Image>();
        logo.onTheBus = Child(logo.gameObject, "OnTheBus").AddComponent<Image>();
        logo.singAndPlay = Child(logo.gameObject, "SingAndPlay").AddComponent<Image>();
        menu.wheelsOnTheBusSong = new GameObject("Song").AddComponent<AudioSource>();
        menu.wheelsOnTheBusSong.clip = AudioClip.Create("WheelsOnTheBus", 44100 * 60, 2, 44100, false);
        menu.busParent = new GameObject("BusStand").transform;
        menu.busParent.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 2);
        menu.busParent.gameObject.AddComponent<GenericFeedbackButton>().duration = 1f;
        // SceneLoader switches these off when it leaves the menu, so neither the canvas nor the
        // bus stays over the next scene.
        menu.sceneLoader.objectsToDisable = new[] { canvas, menu.busParent.gameObject };
    }

    static GameObject BusPrefab()
    {
        var bus = new GameObject("CalterelBus");
        bus.AddComponent<Rigidbody2D>();
        bus.AddComponent<WheelJoint2D>();
        bus.AddComponent<WheelJoint2D>();
        Child(bus, "Engine").AddComponent<AudioSource>();
        bus.AddComponent<DragableCalterelBus>();
        return bus;
    }

    static GameObject PopupPrefab()
    {
        var root = new GameObject("InAppPopup");
        root.AddComponent<Canvas>();
        var iap = root.AddComponent<IapManager>();
        iap.animator = root.AddComponent<Animator>();
        var slider = Child(root, "Illustrations").AddComponent<IllustrationsSlider>();
        iap.illustationSlider = slider;
        iap.priceText = Child(root, "Price").AddComponent<Text>();
        iap.badConnectionMessage = Child(root, "BadConnection");
        iap.IAPMessage = Child(root, "IAPMessage");
        // Children get indices in creation order (Illustrations 0 to RestoreFailed 4), so this
        // call must stay fifth.
        Child(root, "RestoreFailed").SetActive(false);   // child 4, as the menu expects
        iap.restorePurchase = Button(root, "Restore").gameObject;
        Button(root, "Buy").onClick.AddPersistentListener(iap, "TryAndBuy");
        GameObject gate = Child(root, "AgeGate");
        var age = gate.AddComponent<AgeVerification>();
        age.answerText = Child(gate, "Answer").AddComponent<Text>();
        // Each digit button passes its own digit d to AddDigit.
        for (int d = 0; d <= 9; d++) Button(gate, "Digit" + d).onClick.AddPersistentListener(age, "AddDigit", d);
        Button(gate, "Validate").onClick.AddPersistentListener(age, "Validate");
        // The gate starts hidden; showing it later runs KeypadGate.OnEnable, which clears the
        // entry.
        gate.SetActive(false);
        // The field is private, so it is set by reflection. A renamed field makes GetField return
        // null and SetValue throw.
        typeof(IapManager).GetField("ageVerificationGate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(iap, age);
        return root;
    }

    static Button Button(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Button>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale unchanged under
        // its parent.
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
