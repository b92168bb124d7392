/*
 * Loads a named scene after a short button-click delay. It first hides the listed objects and any
 * assigned end-game UI and spawns a loading overlay from Resources. Two flags on
 * ClassroomAvatarSave can be set beforehand to steer the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Purpose: Utilise Scene Manager for scene loading
/// The delay using StartCoroutine gives smooth scene transitions.
/// </summary>

public class SceneLoader : MonoBehaviour
{
    public GameObject[] objectsToDisable;
	public GameObject uiEndGame;

    public void OnButtonClicked(string sceneName)
    {
        SoundManager.Instance.PlaySound("sfx/ButtonClick");
		StartCoroutine(DelayedLoad(sceneName));
	}

	public void SetNurseryMode(bool spectatorMode)
	{
		ClassroomAvatarSave.Instance.isSpectatorMode = spectatorMode;
	}

	public void SetCalterelBusMode(bool calterelBusMode)
	{
		ClassroomAvatarSave.Instance.isCalterelBus = calterelBusMode;
	}

    IEnumerator DelayedLoad(string sceneName)
    {
		yield return Yielders.Get(0.15f);
		for (int i = 0; i < objectsToDisable.Length; ++i)
			objectsToDisable[i].SetActive(false);

        //instantiate load;
        var loadingScreen = Instantiate(Resources.Load("UILoading/UILoading")) as GameObject;

		// uiEndGame is optional; UIEndGame assigns its own root object here when it starts.
		if (uiEndGame != null)
			uiEndGame.SetActive(false);

		yield return Yielders.Get(0.2f);

		SceneManager.LoadScene(sceneName); 
    }

}
