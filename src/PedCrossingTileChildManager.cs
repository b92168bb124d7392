using System.Collections.Generic;
using UnityEngine;

public class PedCrossingTileChildManager : MonoBehaviour
{
	/// <summary>
	/// The bus engine reference.
	/// </summary>
	public FPSBusEngine busRef;

	/// <summary>
	/// The bus controller reference.
	/// </summary>
	public FPSBusController busControllerRef;

	/// <summary>
	/// The bus trigger.
	/// </summary>
	public GameObject busTrigger;

	/// <summary>
	/// The kids waving trigger.
	/// </summary>
	public GameObject kidsWavingTrigger;

	/// <summary>
	/// The bus sign.
	/// </summary>
	public GameObject busSign;

	/// <summary>
	/// The close door audio.
	/// </summary>
	public AudioClip closeDoorAudio;

	/// <summary>
	/// The open door audio.
	/// </summary>
	public AudioClip openDoorAudio;

	/// <summary>
	/// The childs used.
	/// </summary>
	public List<GameObject> childs = new List<GameObject>();

	/// <summary>
	/// The skins used.
	/// </summary>
	public List<string> usedSkins = new List<string>();
	/// <summary>
	/// Holds the skin names that are allowed for children, filled from the first child's skeleton
	/// data.
	/// </summary>
	private List<string> allSkins = new List<string>();

	public bool hasChilds, areChildPickedUp;
	private bool hasChildMoved;

	private void Awake()
	{
	}

	// Use this for initialization
	private void Start()
	{
		// Must run before the loop, which picks from allSkins.
		GetRandomSkin();

		for (int i = 0; i < childs.Count; i++)
		{
			allSkins.Shuffle();
			childs[i].SetActive(true);

			int index;

			do
			{
				// Retries until it finds a skin not yet used. If there are more children than
				// eligible skins, this never ends; an empty allSkins makes the index lookup throw.
				index = Random.Range(0, allSkins.Count);
			} while (usedSkins.Contains(allSkins[index]));

			childs[i].GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin(allSkins[index]);
			// Resets the pose so attachments from the new skin show right away.
			childs[i].GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetToSetupPose();
			usedSkins.Add(allSkins[index]);
		}

		hasChilds = true;
		busTrigger.SetActive(true);
		kidsWavingTrigger.SetActive(true);
	}

	// Update is called once per frame
	private void Update()
	{
		// Only the first child's progress is checked; the others are assumed to finish at the same
		// time, since they all move at the same speed.
		if (hasChildMoved && childs[0].GetComponent<SplineWalker>().progress >= 1f)
		{
			ProgressBarManager.Instance.InstantiateCoins();
			busRef.isStalled = false;
			busControllerRef.busAnimator.SetTrigger("CloseDoor");
			SoundManager.Instance.PlaySound(closeDoorAudio);
			// Cleared at once so the reward and door close happen only once per pickup.
			hasChildMoved = false;

			// Progression is capped at 10; after that, saving is skipped.
			if (AccountManager.Instance.CurrentKid.state.currentKidPanelProgression < 10)
			{
				AccountManager.Instance.CurrentKid.state.currentKidPanelProgression++;
				SaveData();
			}
		}
	}

	/// <summary>
	/// Moves the child into bus.
	/// </summary>
	public void MoveChildIntoBus()
	{
		for (int i = 0; i < childs.Count; i++)
		{
			childs[i].GetComponent<SplineWalker>().enabled = true;
			childs[i].GetComponent<SplineWalker>().speed = 4f;
			// Set inside the loop, so with no children Update never completes the pickup.
			hasChildMoved = true;
		}

		ChildWalks();
		areChildPickedUp = true;
	}

	/// <summary>
	/// Child waves.
	/// </summary>
	public void ChildWaves()
	{
		for (int i = 0; i < childs.Count; i++)
		{
			childs[i].GetComponentInChildren<Animator>().SetTrigger("WaveHandLoop");
		}
	}

	/// <summary>
	/// Child walks.
	/// </summary>
	public void ChildWalks()
	{
		for (int i = 0; i < childs.Count; i++)
		{
			childs[i].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
		}
	}

	public void GetRandomSkin()
	{
		foreach (Spine.Skin skin in childs[0].GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.data.skins)
		{
			// Skins with these name fragments are left out of the random pool for waiting
			// children.
			if (!skin.name.Contains("Back") && !skin.name.Contains("Teacher") && !skin.name.Contains("Driver") && !skin.name.Contains("Outline") && !skin.name.Contains("Highlighted") && !skin.name.Contains("default"))
			{
				allSkins.Add(skin.name);
			}
		}

		allSkins.Shuffle();
	}

	private void SaveData()
	{
		// Saves locally and then asks for a server sync; the same order is used in the other save
		// helpers.
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;

		AccountManager.Instance.SaveUserData();
		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}
}
