/*
 * Builds the parents' dashboard object tree inside `EngineLoop.BuildScene` and stores its
 * components in public fields for the tests to reach. Buttons are wired through persistent
 * listeners named by method string, and tests press them by transform path from the root. `Answer`
 * reads the shown equation and types its product on the keypad. Side panels start inactive and
 * 2048 units to the side, so `Shown` is true only once a panel is both active and slid back to the
 * origin.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The parents' dashboard as the main menu scene holds it: the song, the equation gate and its
/// keypad, the main panel (user panel, create-account tip, rate-us popup), the practice and
/// log-in panels, the current kid widget, and the buttons wired to their handlers.
/// </summary>
class DashboardScene
{
    public DashboardController dashboard;
    public MenuEquation gate;
    public ContentMenuMain main;
    public AbstractContentMenu practice;
    public KidProgression user;
    public AudioSource song;
    public Text widgetName;
    public GameObject root;

    /// <summary>
    /// The song starts only after the scene exists, so tests can watch it stop when the dashboard
    /// opens and resume when it closes.
    /// </summary>
    public static DashboardScene Build()
    {
        var s = new DashboardScene();
        EngineLoop.BuildScene(s.Create);
        s.song.Play();
        return s;
    }

    void Create()
    {
        root = new GameObject("Dashboard");
        dashboard = root.AddComponent<DashboardController>();
        dashboard.song = song = root.AddComponent<AudioSource>();
        // A mono clip of 120 seconds at 44100 Hz, set to loop.
        song.clip = AudioClip.Create("song", 44100 * 120, 1, 44100, false);
        song.loop = true;
        // Persistent listeners are found by method name, so renaming a handler in the controller
        // breaks the button silently until it is pressed.
        Button(root, "Parents", dashboard, "RequestToOpenDashboard");
        Button(root, "Back", dashboard, "Back");

        gate = dashboard.menuEquation = Child(root, "Equation").AddComponent<MenuEquation>();
        gate.questionText = Child(gate.gameObject, "Question").AddComponent<Text>();
        gate.answerText = Child(gate.gameObject, "Answer").AddComponent<Text>();
        // Each digit button passes its own digit and is named "Digit" plus that digit, which lets
        // `Answer` press buttons character by character.
        for (int d = 0; d <= 9; d++) Button(gate.gameObject, "Digit" + d, gate, "AddDigit", d);
        Button(gate.gameObject, "Validate", gate, "Validate");
        // The gate starts hidden; pressing "Parents" is what shows it.
        gate.gameObject.SetActive(false);

        main = dashboard.mainMenu = Panel<ContentMenuMain>("MainMenu");
        main.createAccountTip = Child(main.gameObject, "CreateAccountTip");
        main.rateUsPopup = Child(main.gameObject, "RateUs");
        main.createAccountTip.SetActive(false);
        main.rateUsPopup.SetActive(false);
        Button(main.gameObject, "Practice", dashboard, "OpenPracticeMenu");
        GameObject panel = Child(main.gameObject, "UserPanel");
        user = panel.AddComponent<KidProgression>();
        panel.AddComponent<Animator>();
        // Every public `Text` or `Image` field of `KidProgression` gets a child named after the
        // field, so new fields of those types are filled without changes here.
        foreach (var f in typeof(KidProgression).GetFields())
        {
            if (f.FieldType == typeof(Text)) f.SetValue(user, Child(panel, f.Name).AddComponent<Text>());
            if (f.FieldType == typeof(Image)) f.SetValue(user, Child(panel, f.Name).AddComponent<Image>());
        }
        user.emailButton = Button(panel, "Email", user, "DriverLicenseRequest");
        // The email button's `Image` is what tests read to see whether the button is enabled.
        user.emailButton.AddComponent<Image>();
        Child(user.emailButton, "Label").AddComponent<Text>();
        user.nextBtn = Button(panel, "Next", user, "NextKid");
        user.previousBtn = Button(panel, "Previous", user, "PreviousKid");

        practice = dashboard.practiceMenu = Panel<AbstractContentMenu>("PracticeMenu");
        dashboard.specificContentSlider = practice.slide;
        dashboard.loginAndKidsMenu = Panel<ContentMenuLoginAndKids>("LoginAndKids");
        // The dashboard and the main menu share one kid widget, and its name text sits directly
        // under the root.
        dashboard.currentKidWidget = main.currentKidWidget = Child(root, "KidWidget").AddComponent<CurrentKidWidget>();
        widgetName = main.currentKidWidget.kidName = Child(root, "KidName").AddComponent<Text>();
    }

    T Panel<T>(string name) where T : AbstractContentMenu
    {
        GameObject go = Child(root, name);
        // The off-screen offset plus inactivity lets `Shown` tell a panel that has slid in from
        // one that is merely active.
        go.transform.localPosition = new Vector3(2048, 0, 0);
        T menu = go.AddComponent<T>();
        menu.slide = go.AddComponent<UISlide>();
        go.SetActive(false);
        return menu;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// A null argument adds a no-argument listener; the digit buttons pass an int.
    /// </summary>
    static GameObject Button(GameObject parent, string name, Object target, string method, object arg = null)
    {
        GameObject go = Child(parent, name);
        var button = go.AddComponent<Button>();
        if (arg == null) button.onClick.AddPersistentListener(target, method);
        else button.onClick.AddPersistentListener(target, method, arg);
        return go;
    }

    /// <summary>
    /// The path is relative to the root, for example "MainMenu/UserPanel/Next". An unknown path
    /// makes `Find` return null and the press throw.
    /// </summary>
    public void Press(string path) { root.transform.Find(path).GetComponent<Button>().Press(); }

    /// <summary>Reads the equation shown and types its product (plus an offset) on the keypad.</summary>
    public void Answer(int offset = 0)
    {
        // For the question "3 x 7 = ?", q[0] is "3" and q[2] is "7". With an offset of 1 the
        // product is 22, which presses Digit2, Digit2, then Validate.
        string[] q = gate.questionText.text.Split(' ');
        int product = int.Parse(q[0]) * int.Parse(q[2]) + offset;
        foreach (char c in product.ToString()) Press("Equation/Digit" + c);
        Press("Equation/Validate");
    }

    public bool Shown(AbstractContentMenu menu) { return menu.gameObject.activeSelf && menu.transform.localPosition == Vector3.zero; }
}
