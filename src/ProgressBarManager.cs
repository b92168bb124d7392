using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarManager : MonoBehaviour
{
	/// <summary>
	/// The coin prefab.
	/// </summary>
	public GameObject coinPrefab;

	/// <summary>
	/// The successful event pin prefab.
	/// </summary>
	public GameObject successfulEventPinPrefab;

	/// <summary>
	/// The unsuccessful event pin prefab.
	/// </summary>
	public GameObject unsuccessfulEventPinPrefab;

	/// <summary>
	/// The bus handle.
	/// </summary>
	public GameObject busHandle;

	/// <summary>
	/// The game manager reference.
	/// </summary>
	public FPSBusGameManager gameManagerRef;

	/// <summary>
	/// The coin transform.
	/// </summary>
	public Transform coinTransform;

	/// <summary>
	/// The coin particles.
	/// </summary>
	public ParticleSystem coinParticles;

	/// <summary>
	/// The coin text.
	/// </summary>
	public Text coinText;

	/// <summary>
	/// Distance offset between pins
	/// </summary>
	private Vector3 pinOffSet = new Vector3(0, 0.09f, 0);

	/// <summary>
	/// The instance.
	/// </summary>
	private static ProgressBarManager instance;

	/// <summary>
	/// Lazily finds the scene instance; returns null if none exists.
	/// </summary>
	public static ProgressBarManager Instance
	{
		get
		{
			if (instance == null)
				instance = FindObjectOfType<ProgressBarManager>();

			return instance;
		}
	}

	// Use this for initialization
	private void Start()
	{
		coinText.text = AccountManager.Instance.CurrentKid.state.currentKidCurrency.ToString();
	}

	// Update is called once per frame
	private void Update()
	{
		// In the editor, pressing the A key gives a coin outside of any event.
		if (Application.isEditor && Input.GetKeyDown((KeyCode.A)))
			InstantiateCoins();
	}

	/// <summary>
	/// Instantiates the coins.
	/// </summary>
	public void InstantiateCoins()
	{
		// The coin is parented to this UI object and moves from the bus handle to the coin
		// counter.
		GameObject flyingCoin = Instantiate(coinPrefab, busHandle.transform.position, Quaternion.identity, transform);

		iTween.MoveTo(
			flyingCoin,
			iTween.Hash(
				"position", coinTransform.position,
				"speed", 10,
                "easetype", iTween.EaseType.linear,
				"oncomplete", "IncrementCoin",
				"oncompleteparams", iTween.Hash(
                    "pFlyingCoin", flyingCoin
                )                                ,
				"oncompletetarget", gameObject
			)
		);

		iTween.ScaleTo(
			flyingCoin,
			iTween.Hash(
				"scale", Vector3.one * 4f,
				"time", 1f,
				"easetype", iTween.EaseType.linear
			)
		);

		InstantiateGoodPin();
	}

	/// <summary>
	/// Instantiates the good pin.
	/// </summary>
	public void InstantiateGoodPin()
	{
		GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Successful event", string.Empty);

		// Every coin counts as a successful event, because InstantiateCoins always places a good
		// pin.
		gameManagerRef.numberOfSuccessfulEvents++;

		Debug.Log("Number of successful events : " + gameManagerRef.numberOfSuccessfulEvents);

		Debug.Log("Number of level's events : " + gameManagerRef.numberOfEvents);

		GameObject pin = Instantiate(
							 successfulEventPinPrefab,
							 busHandle.transform.position,
							 Quaternion.identity,
							 transform
						 );

		// Sibling index 0 draws the pin behind the other children of the bar.
		pin.transform.SetSiblingIndex(0);
		pin.transform.position += pinOffSet;
	}

	/// <summary>
	/// Instantiates the bad pin.
	/// </summary>
	public void InstantiateBadPin()
	{
		SoundManager.Instance.PlaySound("SFXAudio/failure");

		GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Failed event", string.Empty);

		GameObject pin = Instantiate(
							 unsuccessfulEventPinPrefab,
							 busHandle.transform.position,
							 Quaternion.identity,
							 transform
						 );

		pin.transform.SetSiblingIndex(0);
		pin.transform.position += pinOffSet;
	}

	public void IncrementCoin(object param)
	{
		Hashtable table = (Hashtable) param;
		
		GameObject flyingCoin =  (GameObject) table["pFlyingCoin"];
		
		coinParticles.Play();

		iTween.ScaleTo(
			coinTransform.gameObject,
			iTween.Hash(
				"scale", Vector3.one * 1.5f,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutCubic
			)
		);

		// Starts after the 0.2 s grow, so the icon pops and then returns to scale 1.
		iTween.ScaleTo(
			coinTransform.gameObject,
			iTween.Hash(
				"scale", Vector3.one * 1f,
				"time", 0.2f,
				"delay", 0.2f,
				"easetype", iTween.EaseType.easeInCubic
			)
		);

		SoundManager.Instance.PlaySound("SFXAudio/CoinDrops");

		Destroy(flyingCoin);

		// Each coin is worth 2 and is saved at once; the label is refreshed after the save.
		AccountManager.Instance.CurrentKid.state.currentKidCurrency += 2;

		SaveUpdate();

		coinText.text = AccountManager.Instance.CurrentKid.state.currentKidCurrency.ToString();
	}

	private void SaveUpdate()
	{
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;

		AccountManager.Instance.SaveUserData();
		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}
}
