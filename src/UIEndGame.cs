/*
 * Drives the end-of-game screen. Start checks the stored purchase hash to lock or unlock buttons,
 * wires the menu, retry and next-game buttons for the active scene, and shows the kid's coin
 * balance. It also spawns a display bus and flying coins, then adds coinsToGain to the balance and
 * saves it. Buttons route scene changes through SceneLoader, setting ClassroomAvatarSave flags
 * first where the target scene reads them. The in-app popup is created once, and a completed
 * purchase plays an unlock animation and then enables the locked buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIEndGame : MonoBehaviour
{
#pragma warning disable 0649
    /// <summary>
    /// Number of coins both spawned and added to the kid's balance when Start runs.
    /// </summary>
    public int coinsToGain;
    public GameObject coinPrefab;
    public Transform coinParent;
    public Transform coinTarget;
    public Transform busParent;
    public GameObject busPrefab;
    public GameObject multiTouchInputMgr;
    public GameObject inAppPopupPrefab;
    public GameObject inAppButton;
    public GameObject nextGameLocked;
    public GameObject retryGameLocked;
    public SceneLoader sceneLoaderRef;
    public Button stopButton;
    public Button restartButton;
    public Button calterelButton;
    public Sprite busFpsIcon;
    public Sprite calterelBusIcon;
    public Sprite serviceStationIcon;
    public Sprite interactiveComptine;
    public Text fpsNextLevel;
    public GameObject arrowImage;

    public Animator animator;
    public Text coins;
#pragma warning restore 0649

    public Camera endGameCam;

    /// <summary>
    /// Highest free FPS level; retry is locked once the next level would exceed it.
    /// </summary>
    public int maxFreeFpsLevel = 3;

    private GameObject inAppPopupGO;
    private IapManager iapManager;
    /// <summary>
    /// Balance captured before the reward is added.
    /// </summary>
    private int kidCoins;

    void Awake()
    {
    }

    void Start()
    {
        ClassroomAvatarSave.Instance.isCalterelBus = false;
        GetComponent<Animator>().SetTrigger("Toggle");

        Scene curScene = SceneManager.GetActiveScene();

        bool isPaid = false;
        // The game counts as purchased only when the stored IAP string equals the hash computed by
        // FullVersionIAP.
        if (PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash())
        {
            isPaid = true;
        }
        if (isPaid)
        {
            inAppButton.SetActive(false);
            retryGameLocked.SetActive(false);
            nextGameLocked.SetActive(false);


            restartButton.GetComponent<Button>().interactable = true;
            calterelButton.GetComponent<Button>().interactable = true;
        }
        else
        {
            inAppButton.SetActive(true);
            if (curScene.name == "WheelsOnTheBusFPS")
            {
                // This check runs before SetButtons increments levelToLoad, so it tests the
                // upcoming level. With maxFreeFpsLevel 3, a levelToLoad of 2 gives 3 and stays
                // unlocked, while 3 gives 4 and locks retry.
                if (ClassroomAvatarSave.Instance.levelToLoad + 1 > maxFreeFpsLevel)
                {
                    retryGameLocked.SetActive(true);
                }
                else
                {
                    retryGameLocked.SetActive(false);
                }
            }
        }

        SoundManager.Instance.RefreshCamera();

        SetButtons();

        // The label starts at the balance before this round's coins are added below.
        coins.text = AccountManager.Instance.CurrentKid.state.currentKidCurrency.ToString();
        kidCoins = AccountManager.Instance.CurrentKid.state.currentKidCurrency;


        multiTouchInputMgr = FindObjectOfType<MultiTouchInputManager>().gameObject;
        StartCoroutine(InstantiateBus());
        GenerateCoins(coinsToGain);

        AccountManager.Instance.CurrentKid.state.currentKidCurrency += coinsToGain;
        SaveCurrentKidCoins();

        // Lets SceneLoader hide this whole UI hierarchy when it loads the next scene.
        sceneLoaderRef.uiEndGame = gameObject.transform.root.gameObject;
    }

    void Update()
    {
    }

    /// <summary>
    /// Points SoundManager at the end-game camera, waits briefly and plays the win sound. It then
    /// spawns a display-only bus: physics kinematic, dragging and its first AudioSource disabled,
    /// wheel motors on, and its whole hierarchy moved to the UI layer.
    /// </summary>
    IEnumerator InstantiateBus()
    {
        SoundManager.Instance.SetWantedCamera(endGameCam);

        yield return Yielders.Get(0.2f);

        SoundManager.Instance.PlaySound("sfx/Player_Win");

        var bus = Instantiate(busPrefab, busParent);
        bus.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        bus.GetComponent<DragableCalterelBus>().enabled = false;
        bus.GetComponentInChildren<AudioSource>().enabled = false;
        WheelJoint2D[] wheels = bus.GetComponents<WheelJoint2D>();
        foreach (WheelJoint2D wheel in wheels)
        {
            wheel.useMotor = true;
        }

        SetLayerRecursively(bus, LayerMask.NameToLayer("UI"));
    }

    void GenerateCoins(int p_numberOfCoin)
    {
        for (int i = 0; i < p_numberOfCoin; i++)
        {
            var coin1 = Instantiate(coinPrefab, coinParent.position, coinParent.rotation, coinParent);
            // Fans the coins out by rotation: coin 0 sits at -55 degrees, coin 5 at -20, and each
            // next coin 7 degrees further.
            coin1.transform.localRotation = Quaternion.Euler(0f, 0f, -55 + (i * 7));
            coin1.GetComponent<CoinBehaviour>().Init(coinTarget);
            coin1.GetComponent<CoinBehaviour>().coinText = coins;
            coin1.GetComponent<CoinBehaviour>().Move();
        }
    }

    /// <summary>
    /// Recurses through every descendant, since setting a parent's layer does not change its
    /// children.
    /// </summary>
    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// AddListener appends, so each call adds another handler to the same buttons; Start calls it
    /// once.
    /// </summary>
    public void SetButtons()
    {
        stopButton.onClick.AddListener(MainMenuButton);
        restartButton.onClick.AddListener(ReloadButton);

        Scene curScene = SceneManager.GetActiveScene();

        if (curScene.name == "WheelsOnTheBusFPS")
        {
            SetRandomGameButton("service", "calterel");

            //SET FPS SCENE_INDEX
            arrowImage.SetActive(false);
            fpsNextLevel.gameObject.SetActive(true);

            // Advances the stored level for the next round, capped at 20: 19 becomes 20, and 20
            // stays 20.
            var levelToLoad = ClassroomAvatarSave.Instance.levelToLoad;
            levelToLoad += 1;
            if (levelToLoad <= 20)
            {
                ClassroomAvatarSave.Instance.levelToLoad = levelToLoad;
            }
            else
            {
                ClassroomAvatarSave.Instance.levelToLoad = 20;
            }
            fpsNextLevel.text = ClassroomAvatarSave.Instance.levelToLoad.ToString();
        }
        else if (curScene.name == "ServiceStation")
        {
            // Child 0 of the restart button holds its icon image; SetNativeSize resizes it to the
            // new sprite.
            restartButton.transform.GetChild(0).GetComponent<Image>().sprite = serviceStationIcon;
            restartButton.transform.GetChild(0).GetComponent<Image>().SetNativeSize();
            //SERVICE STATION
            SetRandomGameButton("fps", "calterel");
        }
        else if (curScene.name == "WheelsOnTheBus")
        {
            // Leaving the nursery-rhyme scene clears spectator mode.
            ClassroomAvatarSave.Instance.isSpectatorMode = false;
            restartButton.transform.GetChild(0).GetComponent<Image>().sprite = interactiveComptine;
            restartButton.transform.GetChild(0).GetComponent<Image>().SetNativeSize();
            retryGameLocked.SetActive(false);
            SetRandomGameButton("service", "fps");
        }
        else
        {
            //CALTEREL BUS
            restartButton.transform.GetChild(0).GetComponent<Image>().sprite = calterelBusIcon;
            restartButton.transform.GetChild(0).GetComponent<Image>().SetNativeSize();
            SetRandomGameButton("service", "fps");
        }
    }
    public void MainMenuButton()
    {
        sceneLoaderRef.OnButtonClicked("WheelsOnTheBusMainMenu");
    }

    public void ReloadButton()
    {
        Scene curScene = SceneManager.GetActiveScene();
        // Retrying the CalterelBus scene must set the flag again, since Start cleared it.
        if (curScene.name == "CalterelBus")
        {
            ClassroomAvatarSave.Instance.isCalterelBus = true;
        }
        sceneLoaderRef.OnButtonClicked(curScene.name);
    }

    public void ToggleInAppPopUp()
    {
        SoundManager.Instance.PlaySound("sfx/ButtonClick");

        // The popup is built once under this object's parent and reuses this canvas's world
        // camera; later calls only reopen it.
        if (inAppPopupGO == null)
        {
            inAppPopupGO = Instantiate(inAppPopupPrefab, this.transform.parent);
            inAppPopupGO.GetComponent<Canvas>().worldCamera = GetComponent<Canvas>().worldCamera;

            //for close and UnlockAll;
            iapManager = inAppPopupGO.GetComponent<IapManager>();
        }

        // Removing both observers before adding them keeps one registration each, however many
        // times the popup is opened.
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);
        inAppPopupGO.GetComponent<Animator>().SetTrigger("Open");
        iapManager.illustationSlider.StartSlides();
        iapManager.priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
        FullVersionIAP.Instance.AddPurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.AddPurchaseCompletedObserver(UnlockAll);
    }

    void SetRandomGameButton(string gameOne, string gameTwo)
    {
        // Random.Range with integers excludes the upper bound, so index is 0 or 1 and each game is
        // equally likely.
        string[] aRandomArray = { gameOne, gameTwo };

        int index = UnityEngine.Random.Range(0, aRandomArray.Length);

        switch (aRandomArray[index])
        {
            case "fps":
                calterelButton.transform.GetChild(0).GetComponent<Image>().sprite = busFpsIcon;
                calterelButton.onClick.AddListener(SetFPSButton);
                // Only the FPS choice clears the next-game lock overlay; the other choices leave
                // it in its current state.
                nextGameLocked.SetActive(false);
                break;
            case "calterel":
                calterelButton.transform.GetChild(0).GetComponent<Image>().sprite = calterelBusIcon;
                calterelButton.onClick.AddListener(SetCalterelButton);
                break;
            case "service":
                calterelButton.transform.GetChild(0).GetComponent<Image>().sprite = serviceStationIcon;
                calterelButton.onClick.AddListener(SetServiceStationButton);
                break;
            // An unknown name leaves the icon and listener unchanged, though the icon is still
            // resized below.
            default:
                break;
        }
        calterelButton.transform.GetChild(0).GetComponent<Image>().SetNativeSize();

    }

    public void SetCalterelButton()
    {
        ClassroomAvatarSave.Instance.isCalterelBus = true;
        sceneLoaderRef.OnButtonClicked("CalterelBus");
    }

    public void SetFPSButton()
    {
        sceneLoaderRef.OnButtonClicked("WheelsOnTheBusLevelSelection");
    }

    public void SetServiceStationButton()
    {
        ClassroomAvatarSave.Instance.isCalterelBus = false;
        sceneLoaderRef.OnButtonClicked("ServiceStation");
    }

    public void LoadCustomizationScene()
    {
        // Customization opens only for a purchased game; otherwise the click does nothing.
        if (PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash())
        {
            ClassroomAvatarSave.Instance.isCalterelBus = false;
            sceneLoaderRef.OnButtonClicked("Customization");
        }
    }

    /// <summary>
    /// Forces a state update for the current kid, saves through AccountManager, then starts a
    /// ChainAndFetch request chain.
    /// </summary>
    void SaveCurrentKidCoins()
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
    /// Plays the unlock animation and waits one second for it. It then clears every lock, hides the
    /// purchase button and unregisters both purchase observers so no further unlock runs.
    /// </summary>
    IEnumerator UnlockingAll()
    {
        animator.SetTrigger("Unlock");

		yield return Yielders.Get(1.0f);

		retryGameLocked.SetActive(false);
        nextGameLocked.SetActive(false);
        restartButton.GetComponent<Button>().interactable = true;
        calterelButton.GetComponent<Button>().interactable = true;
        inAppButton.SetActive(false);

        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(iapManager.Close);
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);
    }

    /// <summary>
    /// Unregisters only UnlockAll; the popup's Close observer stays registered.
    /// </summary>
    private void OnDisable()
    {
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(UnlockAll);
    }
}
