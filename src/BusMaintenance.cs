/*
 * Tracks the bus's three repair gauges, electricity, water and air, and resets all of them to 0 at
 * Start. Every change is reported through the static onGaugeLevelChange event. Callers raise the
 * levels through ChargeBattrery, Clean and InflateTires. CheckLevelCompletion listens on the same
 * event; once all three are full, it unsubscribes, raises onLevelComplete and starts the engine a
 * second later. The engine's EndGame saves progress and spawns the end screen. OnEnable subscribes
 * before Start runs, so the resets in Start also pass through the completion check.
 */
using System.Collections;
using UnityEngine;

public class BusMaintenance : MonoBehaviour
{
	public delegate void OnGaugeLevelChange(GaugeType p_gaugeType, float p_value);
	public static event OnGaugeLevelChange onGaugeLevelChange;

	public delegate void OnLevelComplete();
	public static event OnLevelComplete onLevelComplete;

	public GameObject reflectGO;
	public Renderer reflectRenderer;
	public MeshFilter[] dirtMeshFilters;
	
	public SkinnedMeshRenderer[] tiresRenderer;
	public CircleCollider2D[] tireColliders;
	public GameObject hatchCapGo;

	[HideInInspector]
	public float electricityLevel;

	[HideInInspector]
	public float waterLevel;
	
	[HideInInspector]
	public float airLevel;
	
	bool _chargerIsPlugged;
	public bool ChargerIsPlugged
	{
		get
		{
			return _chargerIsPlugged;
		}

		set{
			_chargerIsPlugged = value;
		}
	}

	bool _isclean;
	public bool IsClean
	{
		get
		{
			return _isclean;
		}

		set
		{
			_isclean = value;
		}
	}

	Mesh[] _dirtMeshes;
	Color[] _dirtColors;
	/// <summary>
	/// Transparent white. GetDirty writes it into every vertex colour of each dirt mesh.
	/// </summary>
	Color _startColor = new Color(1F,1F,1F,0F);

	bool isEndGameSpawned;
	public GameObject uiEndGameRef;

	public ChargerController chargerRef;

	/// <summary>
	/// Set in Awake so that ChargerController.Start can already call busMaintenance.OpenHatch.
	/// </summary>
	void Awake()
	{
		chargerRef.busMaintenance = this;

	}

	void Start()
	{
		ClassroomAvatarSave.Instance.isCalterelBus = false;
		chargerRef.busMaintenance = this;

		GoogleAnalyticsSingleton.Instance.LogScreen("Service Station");


		// The integer Random.Range excludes 4, so exactly one of four channels is lit: rand 2
		// gives (0, 0, 1, 0).
		int rand = Random.Range(0,4);
		Color randColor = new Color(rand == 0 ? 1F : 0F, rand == 1 ? 1F : 0F, rand == 2 ? 1F : 0F, rand == 3 ? 1F : 0F);

		_dirtMeshes = new Mesh[dirtMeshFilters.Length];
		for (int i = 0; i < dirtMeshFilters.Length; i++)
		{
			dirtMeshFilters[i].gameObject.SetActive(true);
			dirtMeshFilters[i].GetComponent<MeshRenderer>().material.SetColor("_Mask", randColor);
			// MeshFilter.mesh gives each filter its own mesh instance, so GetDirty's recolouring
			// stays per object.
			_dirtMeshes[i] = dirtMeshFilters[i].mesh;
		}


		BreakTheBusYeah();
	}

	void OnEnable()
	{
		onGaugeLevelChange += CheckLevelCompletion;
	}

	void OnDisable()
	{
		onGaugeLevelChange -= CheckLevelCompletion;
	}

	/// <summary>
	/// Ignores its parameters and reads the three level fields instead. A water level of 0.9 or
	/// more is first snapped to 1.
	/// </summary>
	void CheckLevelCompletion(GaugeType p_gaugeType, float p_value)
	{
		if(waterLevel >= 0.9F)
		{
			waterLevel = 1F;
		}
		
		// Checked on every gauge change until all three gauges are full; the engine starts 1 s later.
		if (electricityLevel >= 1F && waterLevel >= 0.9F && airLevel >= 1F)
		{
			// Unsubscribing first stops later gauge events from starting the engine or raising
			// completion a second time.
			onGaugeLevelChange -= CheckLevelCompletion;
			Invoke("StartBusEngine", 1F);
			if (onLevelComplete != null)
			{
				onLevelComplete();
			}
		}
	}

	/// <summary>
	/// Called by name through Invoke.
	/// </summary>
	void StartBusEngine()
	{
		WheelJoint2D[] wheels = transform.GetComponentsInChildren<WheelJoint2D>();
		
		foreach (WheelJoint2D joint in wheels)
		{
			joint.useMotor = true;
			joint.motor = new JointMotor2D() 
			{
				motorSpeed = -2000F,
				maxMotorTorque = 10000F
			};
		}

		SoundManager.Instance.PlaySound("WheelsOnTheBusFPSAudio/BUS_engineloop");

		StartCoroutine(EndGame());
	}
	
	#region BREAKING GAME

	public void BreakTheBusYeah()
	{
		DischargeBattrery();
		GetDirty();
		DeflateTires();
	}

	/// <summary>
	/// InflateTires raises its air event before its first yield, so the event from ChargeBattrery
	/// is the one that finds all three gauges full. A duration of 0 makes each inflation step
	/// infinite, so the tires fill in one frame.
	/// </summary>
	public void RepairCheat()
	{
		InflateTires(1F, 0F);
		Clean(1F);
		ChargeBattrery(1F);
	}

	public void DischargeBattrery()
	{
		electricityLevel = 0F;
		onGaugeLevelChange(GaugeType.Electricity, 0F);
	}

	#endregion

	#region ELECTRICITY

	/// <summary>
	/// Adds rather than sets. ChargerController adds 0.2 per charge, so about five charges fill the
	/// battery from 0.
	/// </summary>
	public void ChargeBattrery(float p_value)
	{
		electricityLevel += p_value;
		onGaugeLevelChange(GaugeType.Electricity, electricityLevel);
	}

	#endregion

	#region WATER
	public void GetDirty()
	{
		waterLevel = 0F;
		onGaugeLevelChange(GaugeType.Water, 0F);

		// Mesh.colors returns a copy, so each mesh's colour array is rewritten and then assigned
		// back.
		for (int i = 0; i < _dirtMeshes.Length; i++)
		{
			_dirtColors = _dirtMeshes[i].colors;
			for (int j = 0; j < _dirtColors.Length; j++)
			{
				_dirtColors[j] = _startColor;
			}
			
			_dirtMeshes[i].colors = _dirtColors;
		}

	}

	/// <summary>
	/// Sets rather than adds. The event carries the raw value, such as 0.95, before the snap to 1.
	/// The reward runs only while IsClean is false.
	/// </summary>
	public void Clean(float p_value)
	{
		waterLevel = p_value;

		onGaugeLevelChange(GaugeType.Water, waterLevel);

		if(!IsClean && p_value >= 0.9F)
		{
			waterLevel = 1F;
			IsClean = true;

			StartCoroutine(CompleteCleaning(1F));

			GoogleAnalyticsSingleton.Instance.LogEvent("Service Station", "Cleaned Bus", string.Empty);
		}
	}

	#endregion

	/// <summary>
	/// Ramps the reflection material's _Value from 0 to 1 over the duration, waits 2 s, then stops
	/// the particle system under reflectGO.
	/// </summary>
	public IEnumerator CompleteCleaning(float p_duration)
	{
		reflectGO.SetActive(true);
		SoundManager.Instance.PlaySound("sfx/SFX_CleanReward");

		float count = 0F;
		while (count < 1F)
		{
			count += Time.deltaTime / p_duration;
			if (count > 1F)
			{
				count = 1F;
			}

			reflectRenderer.material.SetFloat("_Value", count);
			
			yield return Yielders.EndOfFrame;
		}

		reflectRenderer.material.SetFloat("_Value", 1F);
		yield return Yielders.Get(2F);

		reflectGO.GetComponentInChildren<ParticleSystem>().Stop();
	}

	#region AIR

	public void DeflateTires()
	{
		airLevel = 0F;
		onGaugeLevelChange(GaugeType.Air, 0F);

		foreach (SkinnedMeshRenderer renderer in tiresRenderer)
		{
			renderer.SetBlendShapeWeight(0, 100F);
		}

		foreach (CircleCollider2D collider in tireColliders)
		{
			collider.radius = Mathf.Lerp(0.7F, 0.9F, 0F);
		}
	}

	public void InflateTires(float p_value, float p_duration)
	{
		StartCoroutine(InflatingTires(p_value, p_duration));
	}

	/// <summary>
	/// The event fires with the new level at once. The loop then climbs from the old level at
	/// 1/duration per second. Example: from 0.5, adding 0.25 with duration 1 ends near blend weight
	/// 25 and radius 0.85, which the final assignments then set exactly.
	/// </summary>
	public IEnumerator InflatingTires(float p_value, float p_duration)
	{
		float currentValue = airLevel;
		airLevel += p_value;
		onGaugeLevelChange(GaugeType.Air, airLevel);


		while (currentValue < airLevel)
		{
			currentValue += Time.deltaTime / p_duration;

			foreach (SkinnedMeshRenderer renderer in tiresRenderer)
			{
				renderer.SetBlendShapeWeight(0, Mathf.Max(100F - currentValue * 100F, 0F));
			}

			foreach (CircleCollider2D collider in tireColliders)
			{
				collider.radius = Mathf.Lerp(0.7F, 0.9F, currentValue);
			}
			
			yield return Yielders.EndOfFrame;
		}

		if(airLevel >= 1F)
		{
			SoundManager.Instance.PlaySound("sfx/SFX_CleanReward");
			GoogleAnalyticsSingleton.Instance.LogEvent("Service Station", "Inflated Tires", string.Empty);
		}

		foreach (SkinnedMeshRenderer renderer in tiresRenderer)
		{
			renderer.SetBlendShapeWeight(0, Mathf.Max(100F - airLevel * 100F, 0F));
		}
		
		foreach (CircleCollider2D collider in tireColliders)
		{
			collider.radius = Mathf.Lerp(0.7F, 0.9F, airLevel);
		}

	}

	#endregion

	/// <summary>
	/// Any unfinished iTween on the cap is removed first so the new rotation does not compete with
	/// it.
	/// </summary>
	public void OpenHatch(bool p_open)
	{
		if (p_open)
		{
			if (hatchCapGo.GetComponent<iTween>())
			{
				Destroy(hatchCapGo.GetComponent<iTween>());
			}
			iTween.RotateTo(hatchCapGo, new Vector3(0F, 120F, 0F), 0.3F);

		}
		else
		{
			if (hatchCapGo.GetComponent<iTween>())
			{
				Destroy(hatchCapGo.GetComponent<iTween>());
			}
			iTween.RotateTo(hatchCapGo, new Vector3(0F, 0F, 0F), 0.3F);
		}
	}

	/// <summary>
	/// The counter is raised and saved only while it is below 10. isEndGameSpawned blocks a second
	/// end screen.
	/// </summary>
	IEnumerator EndGame()
	{	
		if(AccountManager.Instance.CurrentKid.state.currentKidCleanBus < 10)
		{
			AccountManager.Instance.CurrentKid.state.currentKidCleanBus++;
			SaveData();
		}

		GoogleAnalyticsSingleton.Instance.LogEvent("Service Station", "Repaired Bus", string.Empty);

		yield return Yielders.Get(3.5F);

		if(!isEndGameSpawned)
		{
			Camera.main.gameObject.SetActive(false);
			GameObject uiEnd = Instantiate(uiEndGameRef);
			uiEnd.GetComponentInChildren<UIEndGame>().coinsToGain = 3;
			uiEnd.GetComponentInChildren<UIEndGame>().sceneLoaderRef = sceneLoaderRef;
			uiEnd.SetActive(true);
			isEndGameSpawned = true;
		}
	}

	public SceneLoader sceneLoaderRef;

	private void SaveData()
	{
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
		AccountManager.Instance.SaveUserData();
		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}
}
