/*
 * Runs the bus customization screen. It switches between a 2D exterior view and a 3D interior
 * view, applies paint, tires, stickers, steering wheels, bobble heads and decorations, and sells
 * locked items for the kid's currency. Every button handler takes the same path: the selected UI
 * object's UnlockableObject decides whether the choice applies at once or goes to UnlockObject.
 * UnlockObject checks the price, marks the kid's unlock list and, through UnlockCoroutine, calls
 * the method stored in OnUnlockObject with delegateIndex. Each choice and purchase is written to
 * the current kid's state and pushed through SaveUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class Customization : MonoBehaviour
{
    [Header("-----------------2D - UI------------------")]
    public GameObject[] uiToActivate2D;
    [Header("-----------------3D - UI------------------")]
    public GameObject[] uiToActivate3D;

    [Header("--------------------2D--------------------")]
    public GameObject bus2D;
    public SpriteRenderer[] primaryHullcolor;
    public SpriteRenderer[] secondaryHullcolor;
    public SpriteRenderer[] doorLines;
    public SpriteRenderer[] windows;
    public SpriteRenderer sideLine;
    public SpriteRenderer underBusLine;
    public GameObject[] busWheels;
    public PaintCanonController paintCanon;

    [Header("--------------------3D--------------------")]
    public GameObject bus;
    public GameObject busCam;
    public GameObject startButton, stopButton;
    public BusDriving busDrivingRef;
    public GameObject hornGameObject;
    public GameObject wheelLit;
    public GameObject wheelShadow;
    public GameObject bobbleHead;
    public Transform bobbleHeadPosition;
    public GameObject decoration;
    public Transform decorationPosition;

    public GameObject coinPrefab;
    public Transform coinStartPos;
    public Text currencyText;

    /// <summary>
    /// Indexed by the saved color number, so every paint button index must fall within these eight
    /// entries. Start reads mainColor from the entry and PaintColorCoroutine reads all of its
    /// parts.
    /// </summary>
    public paintColors[] busColors = new paintColors[8];

    public delegate void CustomizeBus(int something);
    /// <summary>
    /// Holds the apply method for the item being bought. Each handler assigns it with '=', which
    /// replaces any earlier subscriber, so only the latest pending choice runs when UnlockCoroutine
    /// invokes it.
    /// </summary>
    public event CustomizeBus OnUnlockObject;

    /// <summary>
    /// LoadBoughtStuff reads a button's position in each of these lists as its index in the
    /// matching unlock list of the kid state.
    /// </summary>
    public List<GameObject> paintButtons = new List<GameObject>();
    public List<GameObject> steeringButtons = new List<GameObject>();
    public List<GameObject> hangingButtons = new List<GameObject>();
    public List<GameObject> bobbleButtons = new List<GameObject>();
    public List<GameObject> tireButtons = new List<GameObject>();
    public List<GameObject> stickerButtons = new List<GameObject>();

    public GameObject[] TwoDScrolls;

    public Sprite outsideBusIcon;
    public Sprite insideBusIcon;
    public Image toggleBtnImage;

    public GameObject mainCanvas;

    public ScrollRect threeDScrollRect;

    /// <summary>
    /// One flag per sticker index from 0 to 7. SetSticker sets the flag, so each sticker is
    /// instantiated at most once while this component lives.
    /// </summary>
    public bool[] placedStickers = new bool[8];
    public List<BoxCollider2D> stickersCollider = new List<BoxCollider2D>();
    public GameObject leftArrow, rightArrow;

    public GameObject stickersColliders;

    public GameObject busDoor;

    /// <summary>
    /// Index of the choice waiting on a purchase. A handler sets it right before UnlockObject, and
    /// the synchronous start of UnlockCoroutine passes it to OnUnlockObject.
    /// </summary>
    int delegateIndex = -1;

    /// <summary>
    /// True between BeginDrag and EndDrag on a steering, bobble or hanging button, set by the
    /// listeners from SetDragOnButtons. Those three handlers ignore clicks while it is set.
    /// </summary>
    private bool buttonDraggedParent;

    void Awake()
    {
        startButton.SetActive(false);
        stopButton.SetActive(false);
        // Gives the 2D bus's BusCustomization a reference to this component during Awake, which
        // comes before the Start calls of the loaded scene.
        bus2D.GetComponent<BusCustomization>().customizationGO = this;
        stickersColliders.SetActive(true);
    }

    void Start()
    {
        // A saved color of -1 means none has been chosen, so the cannon keeps its default color;
        // otherwise the index selects a busColors entry.
        if (AccountManager.Instance.CurrentKid.state.currentKidBusColor > -1)
        {
            this.paintCanon.SetCanonColor(busColors[AccountManager.Instance.CurrentKid.state.currentKidBusColor].mainColor);
        }

        GoogleAnalyticsSingleton.Instance.LogScreen("Customization");
        SaveUpdate();
        LoadBoughtObjects();
        // Makes the 2D bus kinematic and disables its DragableCalterelBus, so neither physics nor
        // that drag script moves it on this screen.
        bus2D.GetComponent<Rigidbody2D>().isKinematic = true;
        bus2D.GetComponent<DragableCalterelBus>().enabled = false;
        ActivateDragableStickers();
        currencyText.text = AccountManager.Instance.CurrentKid.state.currentKidCurrency.ToString();
        // The 3D bus is optional; when it is present it is placed at a fixed world position.
        if (bus != null)
            bus.transform.position = new Vector3(-0.43f, -1.84f, -2.43f);

        SetButtonListeners();
    }

    void Update()
    {
    }

    bool is3DMode;

    /// <summary>
    /// is3DMode starts false, so the first call switches to the perspective 3D view and the next
    /// call returns to the orthographic 2D view. Entering 3D also hides the 2D scroll lists and
    /// resets ChangeSection's scroll state, while leaving 3D only swaps the two UI groups.
    /// </summary>
    public void Toggle2dTo3dUI()
    {
        is3DMode = !is3DMode;

        SoundManager.Instance.PlaySound("sfx/ButtonClick");
        iTween.PunchScale(toggleBtnImage.transform.parent.gameObject, new Vector3(0.5f, 0.5f, 0.5f), 1.0f);
        if (is3DMode)
        {
            Camera.main.orthographic = false;
            toggleBtnImage.sprite = outsideBusIcon;

            for (int i = 0; i < uiToActivate3D.Length; i++)
            {
                uiToActivate3D[i].SetActive(true);
            }

            for (int i = 0; i < uiToActivate2D.Length; i++)
            {
                uiToActivate2D[i].SetActive(false);
            }

            for (int i = 0; i < TwoDScrolls.Length; i++)
            {
                TwoDScrolls[i].SetActive(false);
            }

            GetComponent<ChangeSection>().ResetScrollState();
        }
        else
        {
            Camera.main.orthographic = true;
            toggleBtnImage.sprite = insideBusIcon;

            for (int i = 0; i < uiToActivate3D.Length; i++)
            {
                uiToActivate3D[i].SetActive(false);
            }

            for (int i = 0; i < uiToActivate2D.Length; i++)
            {
                uiToActivate2D[i].SetActive(true);
            }
        }
    }
    //---------------- Customizer ----------------

    // Change Bus Color Function
    public void PaintBus(int paintColor)
    {
        // Nothing happens without a selected UI object, because the lock state and price come from
        // its UnlockableObject. This handler searches up the parents, so the selected object may
        // be a child of the unlockable button.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            KidState kidState = AccountManager.Instance.CurrentKid.state;

            var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponentInParent<UnlockableObject>();
            if (unlockableObject.isUnlocked)
            {
                SoundManager.Instance.PlaySound("sfx/ButtonClick");
                PaintColor(paintColor);
            }
            else
            {
                // delegateIndex and OnUnlockObject must be set before UnlockObject, because a
                // successful purchase calls the stored method with that index before UnlockObject
                // returns.
                delegateIndex = paintColor;
                OnUnlockObject = PaintColor;
                UnlockObject(unlockableObject, kidState.kidUnlockedPaintList);
            }
        }
    }

    /// <summary>
    /// Saves the index immediately, before PaintColorCoroutine has recolored anything.
    /// </summary>
    public void SaveCurrentColor(int wantedBusColor)
    {
        AccountManager.Instance.CurrentKid.state.currentKidBusColor = wantedBusColor;
        SaveUpdate();
    }

    void PaintColor(int paintColor)
    {
        StartCoroutine(PaintColorCoroutine(paintColor));
    }

    /// <summary>
    /// Saves the color and starts the cannon effect first; only after the one-second yield are the
    /// sprites recolored from the same busColors entry. For example, paintColor 3 sets the primary
    /// sprites to busColors[3].mainColor and the secondary sprites to busColors[3].secondaryColor.
    /// </summary>
    IEnumerator PaintColorCoroutine(int paintColor)
    {
        SaveCurrentColor(paintColor);

        // fire particles
        paintCanon.CallPaintCoroutine(busColors[paintColor].mainColor);
        yield return Yielders.Get(1f);

        for (int i = 0; i < primaryHullcolor.Length; i++)
        {
            primaryHullcolor[i].color = busColors[paintColor].mainColor;
        }

        for (int i = 0; i < secondaryHullcolor.Length; i++)
        {
            secondaryHullcolor[i].color = busColors[paintColor].secondaryColor;
        }

        for (int i = 0; i < windows.Length; i++)
        {
            windows[i].color = busColors[paintColor].windows;
        }

        for (int i = 0; i < doorLines.Length; i++)
        {
            doorLines[i].color = busColors[paintColor].doorLines;
        }

        sideLine.color = busColors[paintColor].sideLine;
        underBusLine.color = busColors[paintColor].busUnder;
    }


    public void ChangeTire(int tireIndex)
    {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            KidState kidState = AccountManager.Instance.CurrentKid.state;
            // ChangeTire, BuySticker and the three 3D handlers read UnlockableObject from the
            // selected object itself, not from its parents.
            var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponent<UnlockableObject>();
            if (unlockableObject.isUnlocked)
            {
                SoundManager.Instance.PlaySound("sfx/ButtonClick");
                SetTire(tireIndex);
            }
            else
            {
                delegateIndex = tireIndex;
                OnUnlockObject = SetTire;
                UnlockObject(unlockableObject, kidState.kidUnlockedTireList);
            }
        }
    }

    /// <summary>
    /// Loads the texture from Resources at Tires/Wheel_ plus the index, so index 2 loads
    /// Tires/Wheel_2. It assigns that texture to every wheel's SkinnedMeshRenderer material, then
    /// saves the index.
    /// </summary>
    void SetTire(int tireIndex)
    {
        for (int i = 0; i < busWheels.Length; i++)
        {
            busWheels[i].GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load("Tires/Wheel_" + tireIndex) as Texture;
        }

        SaveCurrentTire(tireIndex);
    }

    void SaveCurrentTire(int tireIndex)
    {
        AccountManager.Instance.CurrentKid.state.currentKidTire = tireIndex;
        SaveUpdate();
    }

    public void BuySticker(int stickerIndex)
    {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            KidState kidState = AccountManager.Instance.CurrentKid.state;
            var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponent<UnlockableObject>();
            if (unlockableObject.isUnlocked)
            {
                SoundManager.Instance.PlaySound("sfx/ButtonClick");
                SetSticker(stickerIndex);
            }
            else
            {
                delegateIndex = stickerIndex;
                OnUnlockObject = SetSticker;
                UnlockObject(unlockableObject, kidState.kidUnlockedStickers);
            }
        }
    }

    /// <summary>
    /// Ignores a sticker that is already placed. Otherwise it spawns the prefab Stickers/Sticker
    /// plus the index as a child at the 2D bus's position, links it back to this component with its
    /// index for later position saves, and stores its starting local position.
    /// </summary>
    void SetSticker(int stickerIndex)
    {
        Debug.Log("Instantiate stickers");
        if (!placedStickers[stickerIndex])
        {
            GameObject sticker = Instantiate(Resources.Load("Stickers/Sticker" + stickerIndex), bus2D.transform.position, Quaternion.identity, bus2D.transform) as GameObject;
            sticker.GetComponent<DragableStickers>().enabled = true;
            sticker.GetComponent<DragableStickers>().customRef = this;
            sticker.GetComponent<DragableStickers>().stickerIndex = stickerIndex;
            SaveCurrentStickerPosition(sticker, stickerIndex);
            placedStickers[stickerIndex] = true;
        }
    }

    //---------------- Local Save Variables ----------------
    public void SaveCurrentStickerPosition(GameObject currentSticker, int stickerIndex)
    {
        // The position is stored relative to the 2D bus, which SetSticker makes the sticker's
        // parent.
        AccountManager.Instance.CurrentKid.state.stickerPositions[stickerIndex] = currentSticker.transform.localPosition;
        SaveUpdate();
        Debug.Log("Saved Sticker Position");
    }

    /// <summary>
    /// Buys only when the price is at most the current currency: a price of 5 with 5 coins succeeds
    /// and leaves 0. On success the flag at objectIndex is set and saved, the button is marked
    /// unlocked, UnlockCoroutine applies the pending choice, and SpendCurrency deducts and animates
    /// the price. On failure nothing is saved; the price tag and the counter shake and a fail sound
    /// plays.
    /// </summary>
    private void UnlockObject(UnlockableObject unlockableObject, List<bool> unlockState)
    {
        if (unlockableObject.objectPrice <= AccountManager.Instance.CurrentKid.state.currentKidCurrency)
        {
            SoundManager.Instance.PlaySound("sfx/ButtonClick");

            // state
            unlockState[unlockableObject.objectIndex] = true;
            SaveUpdate();

            GoogleAnalyticsSingleton.Instance.LogEvent("Customization", "Bought "+ unlockableObject.gameObject.name, string.Empty);

            unlockableObject.isUnlocked = true;
            StartCoroutine(UnlockCoroutine(unlockableObject, unlockState));
            StartCoroutine(SpendCurrency(unlockableObject.objectPrice, unlockableObject, unlockState));
        }
        else
        {
            SoundManager.Instance.PlaySound("sfx/fail");
            iTween.PunchScale(unlockableObject.priceTab, new Vector3(0.5f, 0.5f, 0.5f), 0.5f);
            iTween.PunchScale(currencyText.transform.parent.gameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.5f);
        }
    }

    void ActivateFPSBusCam()
    {
        busCam.SetActive(true);
    }

    /// <summary>
    /// These setters supply the scene objects that the Change methods later replace.
    /// ChangeWantedSteering needs all three, because it copies their transforms.
    /// </summary>
    public void SetSavedSteering(GameObject horn, GameObject wheel, GameObject shadow)
    {
        hornGameObject = horn;
        wheelLit = wheel;
        wheelShadow = shadow;
    }

    public void SetSavedBobbleHead(GameObject savedBobbleHead)
    {
        bobbleHead = savedBobbleHead;
    }

    public void SetSavedDecoration(GameObject savedDecoration)
    {
        decoration = savedDecoration;
    }

    /// <summary>
    /// Uses the same lock check as the other handlers, and the whole handler is skipped while a
    /// drag is in progress.
    /// </summary>
    public void ChangeSteeringWheel(int wantedSteering)
    {
        if (!buttonDraggedParent)
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                KidState kidState = AccountManager.Instance.CurrentKid.state;

                var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponent<UnlockableObject>();
                if (unlockableObject.isUnlocked)
                {
                    SoundManager.Instance.PlaySound("sfx/ButtonClick");
                    ChangeWantedSteering(wantedSteering);
                }
                else
                {
                    delegateIndex = wantedSteering;
                    OnUnlockObject = ChangeWantedSteering;
                    UnlockObject(unlockableObject, kidState.kidUnlockedSteeringList);
                }
            }
        }
    }

    /// <summary>
    /// Each part is replaced the same way. The prefab SteeringWheel plus the index plus the part
    /// name spawns at the old part's world pose as its child. It is then moved to the old part's
    /// parent and given its local scale. Only after that is the old part destroyed, because
    /// destroying it first would also destroy the new child.
    /// </summary>
    public void ChangeWantedSteering(int wantedSteering)
    {
        GameObject horn = Instantiate(Resources.Load("SteeringWheel" + wantedSteering + "/Horn"), hornGameObject.transform.position, hornGameObject.transform.rotation, hornGameObject.transform) as GameObject;
        horn.transform.parent = hornGameObject.transform.parent;
        horn.transform.localScale = hornGameObject.transform.localScale;
        Destroy(hornGameObject);
        hornGameObject = horn;

        GameObject wheelLit = (GameObject)Instantiate(Resources.Load("SteeringWheel" + wantedSteering + "/WheelLit"), this.wheelLit.transform.position, this.wheelLit.transform.rotation, this.wheelLit.transform);
        wheelLit.transform.parent = this.wheelLit.transform.parent;
        wheelLit.transform.localScale = this.wheelLit.transform.localScale;
        Destroy(this.wheelLit);
        this.wheelLit = wheelLit;
        // BusDriving keeps its own references to the wheel and its shadow, so they are pointed at
        // the new objects.
        busDrivingRef.steeringWheel = wheelLit;

        GameObject wheelShadow = (GameObject)Instantiate(Resources.Load("SteeringWheel" + wantedSteering + "/WheelShadow"), this.wheelShadow.transform.position, this.wheelShadow.transform.rotation, this.wheelShadow.transform);
        wheelShadow.transform.parent = this.wheelShadow.transform.parent;
        wheelShadow.transform.localScale = this.wheelShadow.transform.localScale;
        Destroy(this.wheelShadow);
        this.wheelShadow = wheelShadow;
        busDrivingRef.steeringShadowWheel = wheelShadow;

        SaveCurrentSteering(wantedSteering);
    }

    public void ChangeBobbleHead(int wantedBobbleHead)
    {
        if (!buttonDraggedParent)
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                KidState kidState = AccountManager.Instance.CurrentKid.state;

                var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponent<UnlockableObject>();
                if (unlockableObject.isUnlocked)
                {
                    SoundManager.Instance.PlaySound("sfx/ButtonClick");
                    ChangeBobble(wantedBobbleHead);
                }
                else
                {
                    delegateIndex = wantedBobbleHead;
                    OnUnlockObject = ChangeBobble;
                    UnlockObject(unlockableObject, kidState.kidUnlockedBobbleHeads);
                }
            }
        }
    }

    /// <summary>
    /// Choosing the saved bobble head again while one exists removes it and saves -1, so the button
    /// works as a toggle. Any other choice spawns BobbleHeads/Figurine plus the index under
    /// bobbleHeadPosition, replaces the old figure and saves the new index.
    /// </summary>
    void ChangeBobble(int wantedBobble)
    {
        if (AccountManager.Instance.CurrentKid.state.currentKidBobbleHeadInteger == wantedBobble && bobbleHead != null)
        {
            Destroy(bobbleHead);
            AccountManager.Instance.CurrentKid.state.currentKidBobbleHeadInteger = -1;
            SaveUpdate();
        }
        else
        {
            GameObject bobbleHead = Instantiate(Resources.Load("BobbleHeads/Figurine" + wantedBobble), bobbleHeadPosition.position, bobbleHeadPosition.rotation, bobbleHeadPosition) as GameObject;
            Destroy(this.bobbleHead);
            this.bobbleHead = bobbleHead;

            SaveCurrentBobbleHead(wantedBobble);
        }
    }

    public void ChangeDecoration(int wantedDecoration)
    {
        if (!buttonDraggedParent)
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                KidState kidState = AccountManager.Instance.CurrentKid.state;

                var unlockableObject = EventSystem.current.currentSelectedGameObject.GetComponent<UnlockableObject>();
                if (unlockableObject.isUnlocked)
                {
                    SoundManager.Instance.PlaySound("sfx/ButtonClick");
                    ChangeDeco(wantedDecoration);
                }
                else
                {
                    delegateIndex = wantedDecoration;
                    OnUnlockObject = ChangeDeco;
                    UnlockObject(unlockableObject, kidState.kidUnlockedHangingThings);
                }
            }
        }
    }

    /// <summary>
    /// Follows the same toggle rule as ChangeBobble, using Decorations/Decoration prefabs under
    /// decorationPosition and the saved decoration index.
    /// </summary>
    void ChangeDeco(int wantedDecoration)
    {
        if (AccountManager.Instance.CurrentKid.state.currentKidDecorationInteger == wantedDecoration && decoration != null)
        {
            Destroy(decoration);
            AccountManager.Instance.CurrentKid.state.currentKidDecorationInteger = -1;
            SaveUpdate();
        }
        else
        {
            GameObject decoration = Instantiate(Resources.Load("Decorations/Decoration" + wantedDecoration), decorationPosition.position, decorationPosition.rotation, decorationPosition) as GameObject;
            Destroy(this.decoration);
            this.decoration = decoration;

            SaveCurrentDecoration(wantedDecoration);
        }
    }

    void SaveCurrentSteering(int currentSteering)
    {
        AccountManager.Instance.CurrentKid.state.currentKidSteeringInteger = currentSteering;
        AccountManager.Instance.SaveUserData();
        SaveUpdate();
    }

    void SaveCurrentDecoration(int currentDecoration)
    {
        AccountManager.Instance.CurrentKid.state.currentKidDecorationInteger = currentDecoration;
        AccountManager.Instance.SaveUserData();
        SaveUpdate();
    }

    void SaveCurrentBobbleHead(int currentBobbleHead)
    {
        AccountManager.Instance.CurrentKid.state.currentKidBobbleHeadInteger = currentBobbleHead;
        SaveUpdate();
    }

    /// <summary>
    /// Takes the full price from the stored currency and saves it at once, while the counter text
    /// counts down from the old value one step per loop. Only steps 0 to 5 launch a coin toward the
    /// bought button. So a price of 10 with 25 coins shows 24 down to 15 and launches six coins.
    /// </summary>
    IEnumerator SpendCurrency(int price, UnlockableObject objectPos, List<bool> unlockState)
    {
        Vector3 posOffset = new Vector3(0.4f, -0.575f, 0.0f);
        int tempCurrency = AccountManager.Instance.CurrentKid.state.currentKidCurrency;
        AccountManager.Instance.CurrentKid.state.currentKidCurrency -= price;
        SaveUpdate();

        for (int i = 0; i < price; i++)
        {
            tempCurrency--;
            currencyText.text = tempCurrency.ToString();
            if (i <= 5)
            {
                GameObject flyingCoin = Instantiate(coinPrefab, coinStartPos.position, coinStartPos.rotation, mainCanvas.transform);
                // When each coin arrives, iTween calls DestroyCoin on this object by name and
                // passes it the coin.
                iTween.MoveTo(flyingCoin, iTween.Hash("position", objectPos.gameObject.transform.position + posOffset, "time", 0.5f, "easetype", iTween.EaseType.linear, "oncomplete", "DestroyCoin", "oncompletetarget", gameObject, "oncompleteparams", flyingCoin));
                yield return Yielders.Get(0.01f);
            }
            yield return Yielders.Get(0.005f);
        }
    }

    /// <summary>
    /// Reached only through the iTween oncomplete name in SpendCurrency, so renaming this method
    /// leaves the flown coins in place.
    /// </summary>
    void DestroyCoin(GameObject objDestroy)
    {
        Destroy(objDestroy);
    }

    /// <summary>
    /// When started, this runs synchronously up to its first yield, so the unlock trigger, the win
    /// sound and the pending OnUnlockObject call all happen inside UnlockObject. After that it
    /// lowers the lock mask's alpha by 0.1 per step, and the wheel mask's when present, while the
    /// price tag image's alpha is above zero.
    /// </summary>
    IEnumerator UnlockCoroutine(UnlockableObject unlockabledObject, List<bool> unlockState)
    {
        unlockabledObject.GetComponent<Animator>().SetTrigger("UnlockItem");
        SoundManager.Instance.PlaySound("sfx/win_coin");
        OnUnlockObject(delegateIndex);

        // save unlocked state
        SaveUpdate();


        float imageAlpha = 1.0f;
        while (unlockabledObject.priceTab.GetComponent<Image>().color.a > 0.0f)
        {
            imageAlpha -= 0.1f;
            unlockabledObject.lockMask.GetComponent<Image>().color = new Color(1, 1, 1, imageAlpha);
            if (unlockabledObject.wheelMask != null)
            {
                unlockabledObject.wheelMask.GetComponent<Image>().color = new Color(1, 1, 1, imageAlpha);
            }
            yield return Yielders.Get(0.0005f);
        }
        Debug.Log("Saved unlock Items");
    }

    void ActivateDragableStickers()
    {
        // Enables DragableStickers on every sticker listed in BusCustomization's allStickers.
        for (int i = 0; i < bus2D.GetComponent<BusCustomization>().allStickers.Count; i++)
        {
            bus2D.GetComponent<BusCustomization>().allStickers[i].GetComponent<DragableStickers>().enabled = true;
        }
    }
    void LoadBoughtObjects()
    {
        KidState kidState = AccountManager.Instance.CurrentKid.state;

		// Each button list is paired with the unlock list that the matching buy handler writes to.
		LoadBoughtStuff(paintButtons, kidState.kidUnlockedPaintList);
        LoadBoughtStuff(steeringButtons, kidState.kidUnlockedSteeringList);
        LoadBoughtStuff(bobbleButtons, kidState.kidUnlockedBobbleHeads);
        LoadBoughtStuff(hangingButtons, kidState.kidUnlockedHangingThings);
		LoadBoughtStuff(tireButtons, kidState.kidUnlockedTireList);
		LoadBoughtStuff(stickerButtons, kidState.kidUnlockedStickers);
    }

    /// <summary>
    /// For every true flag, the button at the same position is unlocked and its price tag, lock
    /// mask and optional wheel mask are hidden. The flag list needs at least as many entries as
    /// there are buttons. A null list is not read; InitializeArray is called on the kid state
    /// instead, and the buttons stay locked this time.
    /// </summary>
    void LoadBoughtStuff(List<GameObject> buttons, List<bool> unlockedState)
    {
        if (unlockedState != null)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                Debug.Log(unlockedState[i]);
                if (unlockedState[i])
                {
                    buttons[i].GetComponent<UnlockableObject>().isUnlocked = true;
                    buttons[i].GetComponent<UnlockableObject>().priceTab.SetActive(false);
                    buttons[i].GetComponent<UnlockableObject>().lockMask.SetActive(false);
                    if (buttons[i].GetComponent<UnlockableObject>().wheelMask != null)
                    {
                        buttons[i].GetComponent<UnlockableObject>().wheelMask.SetActive(false);
                    }
                }
            }
        }
        else
        {
             AccountManager.Instance.CurrentKid.state.InitializeArray();
        }
    }

    /// <summary>
    /// Every change passes through here. It forces a user update, flags the current kid for a state
    /// update, calls SaveUserData and starts a ChainAndFetch request chain.
    /// </summary>
    void SaveUpdate()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }

    /// <summary>
    /// Only steering, bobble and hanging buttons get drag forwarding, which matches the three
    /// handlers that check buttonDraggedParent.
    /// </summary>
    void SetButtonListeners()
    {
        for (int i = 0; i < steeringButtons.Count; i++)
        {
            SetDragOnButtons(steeringButtons[i]);
        }

        for (int i = 0; i < bobbleButtons.Count; i++)
        {
            SetDragOnButtons(bobbleButtons[i]);
        }

        for (int i = 0; i < hangingButtons.Count; i++)
        {
            SetDragOnButtons(hangingButtons[i]);
        }
    }

    /// <summary>
    /// The button's EventTrigger receives the begin-drag, drag and end-drag events itself, so each
    /// one is forwarded to the enclosing ScrollRect by hand. The button must already have an
    /// EventTrigger component.
    /// </summary>
    void SetDragOnButtons(GameObject button)
    {
        EventTrigger.Entry beginDragEntry = new EventTrigger.Entry();
        beginDragEntry.eventID = EventTriggerType.BeginDrag;
        // The flag is set here and cleared again in the end-drag listener.
        beginDragEntry.callback.AddListener((eventData) => { buttonDraggedParent = true; button.GetComponentInParent<ScrollRect>().OnBeginDrag((PointerEventData)eventData); });
        button.GetComponent<EventTrigger>().triggers.Add(beginDragEntry);

        EventTrigger.Entry whenDragging = new EventTrigger.Entry();
        whenDragging.eventID = EventTriggerType.Drag;
        whenDragging.callback.AddListener((eventData) => { button.GetComponentInParent<ScrollRect>().OnDrag((PointerEventData)eventData); });
        button.GetComponent<EventTrigger>().triggers.Add(whenDragging);

        EventTrigger.Entry endDrag = new EventTrigger.Entry();
        endDrag.eventID = EventTriggerType.EndDrag;
        endDrag.callback.AddListener((eventData) => { buttonDraggedParent = false; button.GetComponentInParent<ScrollRect>().OnEndDrag((PointerEventData)eventData); });
        button.GetComponent<EventTrigger>().triggers.Add(endDrag);
    }
}
