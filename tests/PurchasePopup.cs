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
        EngineLoop.BuildScene(() => prefab = Build());   // no lifecycle: it becomes an asset
        return prefab;
    }

    internal static GameObject Build()
    {
        var root = new GameObject("InAppPopup");
        root.AddComponent<Canvas>();
        var iap = root.AddComponent<IapManager>();
        iap.animator = root.AddComponent<Animator>();
        iap.inAppPopup = root;

        GameObject slides = EndScreenScene.Child(root, "Illustrations");           // child 0
        var slider = slides.AddComponent<IllustrationsSlider>();
        slides.AddComponent<BoxCollider2D>().size = new Vector2(6, 4);
        slider.inAppAnimator = iap.animator;
        slider.illustrationOneStartPos = EndScreenScene.Child(slides, "OneStart").transform;
        slider.illustrationTwoStartPos = EndScreenScene.Child(slides, "TwoStart").transform;
        slider.illustrationTwoStartPos.position = new Vector3(10, 0, 0);
        slider.illustrationSlideOutPos = EndScreenScene.Child(slides, "SlideOut").transform;
        slider.illustrationSlideOutPos.position = new Vector3(-10, 0, 0);
        slider.illustrationSlideInPos = EndScreenScene.Child(slides, "SlideIn").transform;
        slider.illustrationSlideInPos.position = new Vector3(10, 0, 0);
        slider.illustrationOne = EndScreenScene.Child(slides, "IllustrationOne");
        slider.illustrationOne.AddComponent<Image>();
        slider.illustrationTwo = EndScreenScene.Child(slides, "IllustrationTwo");
        slider.illustrationTwo.AddComponent<Image>();
        slider.illustrationTwo.transform.position = new Vector3(10, 0, 0);
        for (int i = 0; i < 4; i++)
        {
            slider.illustrations.Add(new Sprite { name = "illustration" + i });
            slider.illustrationsDots.Add(EndScreenScene.Child(slides, "Dot" + i).AddComponent<Image>());
        }
        iap.illustationSlider = slider;

        iap.priceText = EndScreenScene.Child(root, "Price").AddComponent<Text>();  // child 1
        iap.badConnectionMessage = EndScreenScene.Child(root, "BadConnection");    // child 2
        iap.IAPMessage = EndScreenScene.Child(root, "IAPMessage");                 // child 3
        EndScreenScene.Child(root, "RestoreFailed").SetActive(false);              // child 4

        GameObject gate = EndScreenScene.Child(root, "AgeGate");
        var age = gate.AddComponent<AgeVerification>();
        age.answerText = EndScreenScene.Child(gate, "Answer").AddComponent<Text>();
        for (int d = 0; d <= 9; d++)
            Button(gate, "Digit" + d).onClick.AddPersistentListener(age, "AddDigit", d);
        Button(gate, "Validate").onClick.AddPersistentListener(age, "Validate");
        gate.SetActive(false);
        typeof(IapManager).GetField("ageVerificationGate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(iap, age);

        Button(root, "Buy").onClick.AddPersistentListener(iap, "TryAndBuy");
        iap.restorePurchase = Button(root, "Restore").gameObject;
        iap.restorePurchase.GetComponent<Button>().onClick.AddPersistentListener(iap, "RestorePurchase");
        return Resources.Asset(root);
    }

    /// <summary>Types a year of birth on the gate's keypad and validates, as a grown-up would.</summary>
    public static void AnswerGate(GameObject popup, int yearOfBirth)
    {
        Transform gate = popup.transform.Find("AgeGate");
        foreach (char c in yearOfBirth.ToString())
            gate.Find("Digit" + c).GetComponent<Button>().Press();
        gate.Find("Validate").GetComponent<Button>().Press();
    }

    static Button Button(GameObject parent, string name)
    {
        return EndScreenScene.Child(parent, name).AddComponent<Button>();
    }
}
