using System.Collections.Generic;
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
	/// <summary>
	/// The locked buttons.
	/// </summary>
	public List<GameObject> lockedButtons;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void UnlockFullVersion()
	{
		// Connection failures go to an empty callback, so nothing is shown.
		FullVersionIAP.Instance.RequestToBuyFullVersion(FailureCallbackConnectionError);
	}

	private void FailureCallbackConnectionError()
	{
	}
}
