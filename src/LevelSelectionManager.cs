using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Builds the level map buttons, moves the bus marker and loads the chosen level.
/// </summary>
public class LevelSelectionManager : MonoBehaviour
{
	/// <summary>
	/// The current number of levels.
	/// </summary>
	public int currentNumberOfLevels = 0;

	/// <summary>
	/// The level select button prefab.
	/// </summary>
	public GameObject levelSelectButtonPrefab;

	/// <summary>
	/// The choose level bar.
	/// </summary>
	public GameObject uiNavigation;

	/// <summary>
	/// The bus go.
	/// </summary>
	public GameObject busGO;

	/// <summary>
	/// The scroll blocker.
	/// </summary>
	public GameObject scrollBlocker;

	/// <summary>
	/// The loading screen.
	/// </summary>
	public GameObject loadingScreen;

	/// <summary>
	/// The level select buttons parent.
	/// </summary>
	public Transform levelSelectButtonsParent;

	/// <summary>
	/// The scene loader.
	/// </summary>
	public SceneLoader sceneLoader;

	/// <summary>
	/// The scroll rect.
	/// </summary>
	public ScrollRect scrollRect;

	/// <summary>
	/// THe In App prefab.
	/// </summary>
	public GameObject inAppPrefab;

	/// <summary>
	/// The in app Go.
	/// </summary>
	public GameObject inAppGo;

	/// <summary>
	/// The canvas.
	/// </summary>
	public GameObject canvas;

	/// <summary>
	/// The bus offset.
	/// </summary>
	private Vector3 busOffset = new Vector3(0, -200, 0);

	/// <summary>
	/// The button list.
	/// </summary>
	private List<GameObject> btnList = new List<GameObject>();

	/// <summary>
	/// The iap manager.
	/// </summary>
	private IapManager iapManager;

	/// <summary>
	/// The current level to load.
	/// </summary>
	private int currentLevelToLoad;

	/// <summary>
	/// The previous level.
	/// </summary>
	private int previousLevel;

	/// <summary>
	/// The target button.
	/// </summary>
	private GameObject targetButton;

	/// <summary>
	/// Start
	/// </summary>
	void Start()
	{
		GoogleAnalyticsSingleton.Instance.LogScreen("Calterel Bus");

		SetButtons();
	}

	/// <summary>
	/// Sets the level to load.
	/// </summary>
	/// <param name="levelToLoad">Level to load.</param>
	public void SetLevelToLoad(int levelToLoad)
	{
		// Bool showing if a kid already passed the 1st level
		if (levelToLoad >= 3 && !AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBusFps)
		{
			// Setting to true (can't be otherwise lol)
			AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBusFps = true;
			// Saved at once; SaveKidData runs again below.
			SaveKidData();
		}

		// Play an UI click sound
		SoundManager.Instance.PlaySound("sfx/ButtonClick");

		currentLevelToLoad = levelToLoad;
		// The last level played must be read here, before it is overwritten below.
		ClassroomAvatarSave.Instance.previousLevel = AccountManager.Instance.CurrentKid.state.lastLevelPlayed;
		previousLevel = ClassroomAvatarSave.Instance.previousLevel;

		ClassroomAvatarSave.Instance.levelToLoad = levelToLoad;
		// Levels start at 1 while btnList starts at 0, so level 3 uses btnList[2].
		targetButton = btnList[levelToLoad - 1];

		scrollBlocker.SetActive(true);

		iTween.PunchScale(btnList[levelToLoad - 1], new Vector3(0.35f, 0.35f, 0f), 1f);

		AccountManager.Instance.CurrentKid.state.lastLevelPlayed = levelToLoad;

		SaveKidData();

		ScrollReposition(targetButton.GetComponent<RectTransform>());

		// Moving the bus to the concerned button
		StartCoroutine(MoveBusToButton(levelToLoad));

		// Google Analytics Event
		GoogleAnalyticsSingleton.Instance.LogEvent("Level Selected", levelToLoad.ToString(), string.Empty);
	}

	private IEnumerator SetBusPosition()
	{
		// Waits one frame so the rebuilt buttons are in place before positioning.
		yield return Yielders.Get(0.00001f); // to avoid error. Without this line, busGO == null

		int lastPlayedLevel = AccountManager.Instance.CurrentKid.state.lastLevelPlayed - 1; // -1 since the 1st button in hierarchy is the first lvl

		if (lastPlayedLevel < 0)
		{
			lastPlayedLevel = 0;
		}

		// The bus sits at the last unlocked level, not the last played one; lastUnlockedLevel must
		// be at least 1.
		targetButton = btnList[AccountManager.Instance.CurrentKid.state.lastUnlockedLevel - 1];
		ScrollReposition(targetButton.GetComponent<RectTransform>());

		// Setting the bus to the last unlocked level
		busGO.transform.localPosition = targetButton.transform.localPosition;
		busGO.transform.localPosition += busOffset;
	}

	/// <summary>
	/// Moves the bus to button.
	/// </summary>
	/// <param name="buttonIndex">Button index.</param>
	private IEnumerator MoveBusToButton(int buttonIndex)
	{
		// Bus - Button position difference
		float diff = busGO.transform.localPosition.x - targetButton.transform.localPosition.x;

		// Tricking the whole thing to activate the scene considerably faster if
		// it's the same button clicked again
		if ((diff < 0.005f && diff > -0.005f) && ((targetButton.transform.localPosition.y - (busGO.transform.localPosition.y - busOffset.y)) < 1 && (targetButton.transform.localPosition.y - (busGO.transform.localPosition.y - busOffset.y)) > -1))
		{
			// If the bus already sits at the button (within 0.005 on x and 1 on y), the scene
			// loads at once.
			ActivateLoadingScreen();

			yield break;
		}

		// If button is on higher Y axis or below or if the current level is < to the past one
		if ((targetButton.transform.localPosition.y - (busGO.transform.localPosition.y - busOffset.y)) > 1 ||
		        (targetButton.transform.localPosition.y - (busGO.transform.localPosition.y - busOffset.y)) < -1 ||
		        currentLevelToLoad < previousLevel)
		{
			// A change of row, or going back to an earlier level, sends the bus off the road first
			// and re-enters at the target row.
			MoveToEndOfRoad();
		}
		else
		{
			// Moving the bus into the "loading zone"
			iTween.MoveTo(busGO, iTween.Hash(
					 "position", btnList[buttonIndex - 1].transform.localPosition + busOffset,
					 "time", 2.5f,
					 "islocal", true
				 ));
		}

		// Waits 2 s plus 0.51 s for the move and sound before loading the scene.
		yield return Yielders.Get(2);

		SoundManager.Instance.PlaySound("WheelsOnTheBusFPSAudio/Bus_tourne");

		// Loading the scene
		yield return Yielders.Get(0.51f);
		ActivateLoadingScreen();
	}

	private void MoveToEndOfRoad()
	{
		iTween.MoveAdd(
			busGO,
			iTween.Hash(
				"x", 375f,
				"time", 1f,
				"easetype", "linear",
				"oncomplete", "MoveToButton",
				"oncompletetarget", gameObject
			)
		);
	}

	public void MoveToButton()
	{
		// Placed at x 250 in world space and 15 units below the target button, then moved to the
		// button.
		busGO.transform.position = new Vector3(250, targetButton.transform.position.y - 15, targetButton.transform.position.z);

		iTween.MoveTo(
			busGO,
			iTween.Hash(
				"x", targetButton.transform.position.x + 1.5f,
				"y", busGO.transform.position.y,
				"time", 1.5f
			)
		);
	}

	public void ScrollReposition(RectTransform obj)
	{
		Vector2 pos = scrollRect.transform.InverseTransformPoint(obj.transform.position);
		float h = scrollRect.GetComponent<RectTransform>().rect.height;
		float h2 = obj.rect.height;

		// Buttons above a quarter of the view height scroll down by the button height plus 100;
		// those below scroll up by the height plus 275. At exactly h/4 nothing moves.
		if (pos.y > h / 4)
		{
			levelSelectButtonsParent.GetComponent<RectTransform>().localPosition = new Vector3(levelSelectButtonsParent.localPosition.x, levelSelectButtonsParent.localPosition.y - h2 - 100, 0);
		}

		if (pos.y < h / 4)
		{
			levelSelectButtonsParent.GetComponent<RectTransform>().localPosition = new Vector3(levelSelectButtonsParent.localPosition.x, levelSelectButtonsParent.localPosition.y + h2 + 275, 0);
		}
	}

	/// <summary>
	/// Sets the locked levels.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="buttonIndex">Button index.</param>
	private void SetLockedLevels(GameObject button, int buttonIndex)
	{
		KidState currentKidState = AccountManager.Instance.CurrentKid.state;

		bool vol2Unlocked = false;

		// The full version counts as bought only when the stored IAP string matches the computed
		// hash.
		if (PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash())
		{
			vol2Unlocked = true;
		}

		if (!vol2Unlocked)
		{
			// Without the full version, only the first three unlocked levels can be played; the
			// other buttons open the purchase popup.
			if (buttonIndex <= currentKidState.lastUnlockedLevel && buttonIndex <= 3)
			{
				button.GetComponent<Button>().interactable = true;
				button.transform.GetChild(0).gameObject.SetActive(true);
				button.transform.GetChild(1).gameObject.SetActive(false);
			}
			else
			{
				// The locked buttons keep the prefab's interactable state; the click is caught
				// through the EventTrigger.
				EventTrigger trigger = button.AddComponent<EventTrigger>();
				EventTrigger.Entry entry = new EventTrigger.Entry();

				entry.eventID = EventTriggerType.PointerClick;
				entry.callback.AddListener((eventData) => ToggleInAppPopUp());
				trigger.triggers.Add(entry);
			}
		}
		else
		{
			if (buttonIndex <= currentKidState.lastUnlockedLevel)
			{
				button.GetComponent<Button>().interactable = true;
				button.transform.GetChild(0).gameObject.SetActive(true);
				button.transform.GetChild(1).gameObject.SetActive(false);
			}
			else
			{
				button.GetComponent<Button>().interactable = false;
				button.transform.GetChild(0).gameObject.SetActive(true);
				button.transform.GetChild(1).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Displays an Image about the locked levels.
	/// </summary>
	public void ToggleInAppPopUp()
	{
		// First, look if the gameobject is assigned or not
		if (inAppGo == null)
		{
			// The popup is created once and reused; it uses the same camera as the level canvas.
			inAppGo = Instantiate(inAppPrefab, transform.parent);
			inAppGo.GetComponent<Canvas>().worldCamera = canvas.GetComponent<Canvas>().worldCamera;
			iapManager = inAppGo.GetComponent<IapManager>();
		}

		inAppGo.GetComponent<Animator>().SetTrigger("Open");
		iapManager.illustationSlider.StartSlides();
		iapManager.priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
		// The restore-failed panel is taken from child index 4 of the popup.
		FullVersionIAP.Instance.canvasRestoreFailed = inAppGo.transform.GetChild(4).gameObject;

		FullVersionIAP.Instance.AddPurchaseCompletedObserver(new FullVersionIAP.PurchaseCompleted(iapManager.Close));
		// Observers are added on every open, so opening the popup again registers them again.
		FullVersionIAP.Instance.AddPurchaseCompletedObserver(new FullVersionIAP.PurchaseCompleted(SetButtons));
	}

	public void SetButtons()
	{
		// Détruire les boutons avant de les recréer pour éviter des bugs de superposition de boutons
		for (int i = 0; i < btnList.Count; i++)
		{
			// Old buttons are destroyed before new ones are made, so a rebuild after a purchase
			// does not stack buttons.
			Destroy(btnList[i]);
		}

		btnList.Clear();

		// On crée x boutons
		for (int i = 0; i < currentNumberOfLevels; i++)
		{
			int levelIndex = i + 1;

			GameObject btn = Instantiate(levelSelectButtonPrefab, levelSelectButtonsParent);

			// Définition du text dans le bouton
			btn.GetComponentInChildren<Text>().text = levelIndex.ToString();
			btn.GetComponentInChildren<Text>().gameObject.SetActive(false);
			// levelIndex is a fresh local on each pass, so each listener gets its own level.
			btn.GetComponent<Button>().onClick.AddListener(() => SetLevelToLoad(levelIndex));

			// Setting stars on buttons
			if (AccountManager.Instance.CurrentKid.state.fullyCompletedLevels[levelIndex - 1])
			{
				btn.transform.GetChild(2).gameObject.SetActive(true);
			}

			SetLockedLevels(btn, levelIndex);
			btnList.Add(btn);
		}

		StartCoroutine(SetBusPosition());
	}

	/// <summary>
	/// Activates the loading screen.
	/// </summary>
	private void ActivateLoadingScreen()
	{
		sceneLoader.OnButtonClicked("WheelsOnTheBusFPS");
	}

	private void SaveKidData()
	{
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;

		AccountManager.Instance.SaveUserData();
		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}
}
