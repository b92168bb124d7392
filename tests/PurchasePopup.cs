/*
 * Builds a purchase popup in code: an IapManager with its slides, price text, connection message,
 * restore-failed panel, age-gate keypad and buy and restore buttons, each button bound to a method
 * by name. Prefab runs Build inside EngineLoop.BuildScene and hands back the object it produced,
 * while tests can call Build directly. The manager's non-public age gate field is set through
 * reflection. AnswerGate drives the keypad by finding children by name, so it relies on the names
 * Build gives.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The full-version purchase popup prefab (IapManager), shared by the main menu, the level
/// selection and the end screen. Child 4 is the restore-failed panel, as the openers expect.
/// </summary>
static class PurchasePopup
{
    public static GameObject Prefab()
    {
        GameObject prefab = null;
        // The local is assigned only inside the callback, so the returned value depends on
        // BuildScene having run it before returning.
        EngineLoop.BuildScene(() => prefab = Build());   // no lifecycle: it becomes an asset
        return prefab;
    }

    internal static GameObject Build()
    {
        var root = new GameObject("InAppPopup");
        root.AddComponent<Canvas>();
        var iap = root.AddComponent<IapManager>();
        // The same Animator is later handed to the slider, so the popup and its slides share one
        // animator.
        iap.animator = root.AddComponent<Animator>();
        iap.inAppPopup = root;

        // The order of Child calls on root fixes the sibling indices, so adding a child before
        // RestoreFailed moves it off index 4.
        GameObject slides = Child(root, "Illustrations");           // child 0
        var slider = slides.AddComponent<IllustrationsSlider>();
        slider.inAppAnimator = iap.animator;
        slider.illustrationOneStartPos = Child(slides, "OneStart").transform;
        slider.illustrationTwoStartPos = Child(slides, "TwoStart").transform;
        slider.illustrationSlideOutPos = Child(slides, "SlideOut").transform;
        slider.illustrationSlideInPos = Child(slides, "SlideIn").transform;
        slider.illustrationOne = Child(slides, "IllustrationOne");
        slider.illustrationOne.AddComponent<Image>();
        slider.illustrationTwo = Child(slides, "IllustrationTwo");
        slider.illustrationTwo.AddComponent<Image>();
        // The sprite list and the dot list grow together, so index i names both "illustration" + i
        // and dot i, for i from 0 to 3.
        for (int i = 0; i < 4; i++)
        {
            slider.illustrations.Add(new Sprite { name = "illustration" + i });
            slider.illustrationsDots.Add(Child(slides, "Dot" + i).AddComponent<Image>());
        }
        iap.illustationSlider = slider;

        iap.priceText = Child(root, "Price").AddComponent<Text>();  // child 1
        iap.badConnectionMessage = Child(root, "BadConnection");    // child 2
        // The method is named by a string, so renaming it on IapManager is not caught at compile
        // time.
        Button(iap.badConnectionMessage, "Retry").onClick.AddPersistentListener(iap, "Retry");
        iap.IAPMessage = Child(root, "IAPMessage");                 // child 3
        // The panel gets no component and starts hidden; only its index and name identify it.
        Child(root, "RestoreFailed").SetActive(false);              // child 4

        GameObject gate = Child(root, "AgeGate");
        var age = gate.AddComponent<AgeVerification>();
        age.answerText = Child(gate, "Answer").AddComponent<Text>();
        // Ten keys, 0 to 9 inclusive, each passing its own digit to AddDigit.
        for (int d = 0; d <= 9; d++)
            Button(gate, "Digit" + d).onClick.AddPersistentListener(age, "AddDigit", d);
        Button(gate, "Validate").onClick.AddPersistentListener(age, "Validate");
        gate.SetActive(false);
        // GetField returns null if the field is renamed or made public, and SetValue on null then
        // throws NullReferenceException.
        typeof(IapManager).GetField("ageVerificationGate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(iap, age);

        Button(root, "Buy").onClick.AddPersistentListener(iap, "TryAndBuy");
        // The field keeps the button's GameObject, so the listener is reached back through
        // GetComponent.
        iap.restorePurchase = Button(root, "Restore").gameObject;
        iap.restorePurchase.GetComponent<Button>().onClick.AddPersistentListener(iap, "RestorePurchase");
        return Resources.Asset(root);
    }

    /// <summary>Types a year of birth on the gate's keypad and validates, as a grown-up would.</summary>
    public static void AnswerGate(GameObject popup, int yearOfBirth)
    {
        Transform gate = popup.transform.Find("AgeGate");
        // The year is typed digit by digit: 1994 presses Digit1, Digit9, Digit9, Digit4; a
        // negative year would look for "Digit-", which Find does not return.
        foreach (char c in yearOfBirth.ToString())
            gate.Find("Digit" + c).GetComponent<Button>().Press();
        gate.Find("Validate").GetComponent<Button>().Press();
    }

    static GameObject Child(GameObject parent, string name) { return EndScreenScene.Child(parent, name); }

    /// <summary>
    /// The child's name doubles as the path that Find uses in the tests.
    /// </summary>
    static Button Button(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Button>();
    }
}
