/*
 * Sets up the main menu. Start logs the screen, pads the current kid's unlock lists to their
 * expected sizes and saves, spawns a physics-driven bus, and locks the paid buttons unless the
 * stored purchase hash matches. A purchase or restore registered through ToggleInAppPopUp or
 * RestorePurchases calls UnlockAll, which animates and then unlocks those buttons; UnlockStuff
 * does the same instantly. The remaining methods start the nursery rhyme scene and toggle the
 * song.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMainMenu : MonoBehaviour
{
#pragma warning disable 0649
    public GameObject busPrefab;
    public GameObject inAppPopupPrefab;
    public Transform busParent;
    public GameObject calterelBtn;
    public GameObject lockedCalterel;
    public GameObject customBtn;
    public GameObject lockedCustom;
    public GameObject serviceBtn;
    public GameObject lockedService;
    public GameObject unlockButton;
    public Animator buttonsAnimator;
    public Sprite unMuteSprite;
    public Image muteButtonImage;
    public SceneLoader sceneLoader;
    public AudioSource wheelsOnTheBusSong;
#pragma warning restore 0649

    private bool isMute;
    private bool popUpToggle;

    private GameObject inAppPopupGO;
    private IapManager iapManager;

    /// <summary>
    /// Original mute button sprite, captured in Start so MuteUnMute can restore it.
    /// </summary>
    private Sprite muteSprite;

    void Start()
    {
        GoogleAnalyticsSingleton.Instance.LogScreen("Main Menu");
        muteSprite = muteButtonImage.sprite;
        ClassroomAvatarSave.Instance.isCalterelBus = false;
        // InitializeArray runs before the lists are read and padded.
        AccountManager.Instance.CurrentKid.state.InitializeArray();
        CheckAllItemsLists();
        SaveUpdate();
        InstantiateBus();

        bool isPaid = false;
        // Same purchase test as the end-game screen: the stored IAP string must equal
        // FullVersionIAP's computed hash.
        if (PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash())
        {
            isPaid = true;
        }

        // Each lock overlay and the unlock button show exactly when the game is unpaid, and the
        // matching buttons accept clicks only when paid.
        lockedCalterel.SetActive(!isPaid);
        lockedService.SetActive(!isPaid);
        unlockButton.SetActive(!isPaid);
        lockedCustom.SetActive(!isPaid);
        calterelBtn.GetComponent<Button>().interactable = isPaid;
        serviceBtn.GetComponent<Button>().interactable = isPaid;
        customBtn.GetComponent<Button>().interactable = isPaid;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            PlayerPrefs.DeleteAll();
        }
    }

    #region Instantiation
    private void InstantiateBus()
    {
        // Unlike the end-game bus, this one stays dynamic with dragging off, and its Rigidbody2D
        // is handed to the GenericFeedbackButton on busParent.
        var bus = Instantiate(busPrefab, busParent);
        bus.GetComponent<Rigidbody2D>().isKinematic = false;
        bus.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX;
        bus.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        bus.GetComponent<DragableCalterelBus>().enabled = false;
        busParent.GetComponent<GenericFeedbackButton>().rigidbody = bus.GetComponent<Rigidbody2D>();

        WheelJoint2D[] wheels = bus.GetComponents<WheelJoint2D>();
        foreach (WheelJoint2D wheel in wheels)
        {
            wheel.useMotor = true;
        }

        SetLayerRecursively(bus, LayerMask.NameToLayer("UI"));
    }

    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    #endregion

    public void StartNurseryRhyme()
    {
        // A kid who has not yet played gets spectator mode; both branches load the same scene.
        if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
        {
            ClassroomAvatarSave.Instance.isSpectatorMode = true;
            sceneLoader.OnButtonClicked("WheelsOnTheBus");
        }
        else
        {
            ClassroomAvatarSave.Instance.isSpectatorMode = false;
            sceneLoader.OnButtonClicked("WheelsOnTheBus");
        }
    }

    public void PlayClickSound()
    {
    }

    public void RestorePurchases()
    {
        // UnlockAll is registered as a restore observer; UnlockingAll removes it again after
        // unlocking.
        FullVersionIAP.Instance.RestorePurchases();
        FullVersionIAP.Instance.AddRestorePurchaseCompletedObserver(UnlockAll);
    }

    public void ToggleInAppPopUp()
    {
        SoundManager.Instance.PlaySound("sfx/ButtonClick");

        if (inAppPopupGO == null)
        {
            // Built once under this object's parent, sharing this canvas's world camera; later
            // calls only reopen it.
            inAppPopupGO = Instantiate(inAppPopupPrefab, this.transform.parent);
            inAppPopupGO.GetComponent<Canvas>().worldCamera = GetComponent<Canvas>().worldCamera;
            //for close and UnlockAll;
            iapManager = inAppPopupGO.GetComponent<IapManager>();
        }

        //We remove before adding as it can create multi redundancy
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);

        inAppPopupGO.GetComponent<Animator>().SetTrigger("Open");
        iapManager.illustationSlider.StartSlides();
        iapManager.priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
        // The popup's fifth child is handed to FullVersionIAP as the restore-failed canvas, so the
        // prefab needs at least five children.
        FullVersionIAP.Instance.canvasRestoreFailed = inAppPopupGO.transform.GetChild(4).gameObject;
        FullVersionIAP.Instance.AddPurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.AddPurchaseCompletedObserver(UnlockAll);
    }

    void CheckAllItemsLists()
    {
        // Pads every unlock list of the current kid to the count its state expects; door stickers
        // also use the sticker count.
        KidState currentState = AccountManager.Instance.CurrentKid.state;

        SetDifference(currentState.kidUnlockedStickers, currentState.numberOfStickers);
        SetDifference(currentState.kidUnlockedTireList, currentState.numberOfTires);
        SetDifference(currentState.kidUnlockedPaintList, currentState.numberOfPaints);
        SetDifference(currentState.kidUnlockedBobbleHeads, currentState.numberOfBobbleHeads);
        SetDifference(currentState.kidUnlockedHangingThings, currentState.numberOfHangingThings);
        SetDifference(currentState.kidUnlockedSteeringList, currentState.numberOfSteering);
        SetDifference(currentState.doorStickers, currentState.numberOfStickers);
        SetDifference(currentState.fullyCompletedLevels, currentState.NumberOfLevels);

        SetStickerPositionDifference(currentState.stickerPositions, currentState.numberOfStickers);
    }

    /// <summary>
    /// Appends false entries until the list reaches numberOfElements, e.g. 5 entries with 8
    /// expected adds 3. Longer lists are left as they are.
    /// </summary>
    private void SetDifference(List<bool> currentList, int numberOfElements)
    {
        if (currentList.Count < numberOfElements)
        {
            int difference = numberOfElements - currentList.Count;
            for (int i = 0; i < difference; ++i)
            {
                currentList.Add(false);
            }
        }
        // Each call saves, so Start's sequence runs SaveUpdate ten times in all.
        SaveUpdate();
    }

    private void SetStickerPositionDifference(List<Vector3> currentList, int numberOfElements)
    {
        if (currentList.Count < numberOfElements)
        {
            int difference = numberOfElements - currentList.Count;
            for (int i = 0; i < difference; ++i)
            {
                // Missing sticker positions start at the origin.
                currentList.Add(Vector3.zero);
            }
        }
        SaveUpdate();
    }

    /// <summary>
    /// Flags the kid's state for update, saves through AccountManager and starts a ChainAndFetch
    /// request chain.
    /// </summary>
    void SaveUpdate()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }

    void UnlockAll()
    {
        StartCoroutine(UnlockingAll());
    }

    /// <summary>
    /// After the unlock animation and a one-second wait, unlocks the buttons and hides the unlock
    /// button. It then drops UnlockAll from both purchase and restore observers, along with the
    /// popup's Close.
    /// </summary>
    IEnumerator UnlockingAll()
    {
        buttonsAnimator.SetTrigger("Unlock");

        yield return Yielders.Get(1.0f);

        lockedCalterel.SetActive(false);
        lockedService.SetActive(false);
        lockedCustom.SetActive(false);
        calterelBtn.GetComponent<Button>().interactable = true;
        serviceBtn.GetComponent<Button>().interactable = true;
        customBtn.GetComponent<Button>().interactable = true;
        unlockButton.SetActive(false);

        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);
        FullVersionIAP.Instance.RemoveRestorePurchaseCompletedObserver(UnlockAll);
    }

    /// <summary>
    /// Unlocks at once, with no animation and no observer removal.
    /// </summary>
    public void UnlockStuff()
    {
        lockedCalterel.SetActive(false);
        lockedService.SetActive(false);
        unlockButton.SetActive(false);
        lockedCustom.SetActive(false);
        calterelBtn.GetComponent<Button>().interactable = true;
        serviceBtn.GetComponent<Button>().interactable = true;
        customBtn.GetComponent<Button>().interactable = true;
    }

    public void MuteUnMute()
    {
        // Muting disables the song's AudioSource rather than changing its volume, and the button
        // shows unMuteSprite while muted.
        isMute = !isMute;

        wheelsOnTheBusSong.enabled = !isMute;

        if (isMute)
        {
            muteButtonImage.sprite = unMuteSprite;
        }
        else
        {
            muteButtonImage.sprite = muteSprite;
        }
    }

    /// <summary>
    /// Unregisters only the purchase observer; the restore observer is removed only by
    /// UnlockingAll.
    /// </summary>
    private void OnDisable()
    {
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);
    }
}
