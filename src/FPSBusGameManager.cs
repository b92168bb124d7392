/*
 * Loads the level chosen in the saved avatar data, wires it to the bus and the scene UI, and
 * records the player's progress. Awake spawns the level prefab and hands it the progress bar and
 * the bus before the level creator's own Start builds the grid. EndGame runs once: it shows the
 * end screen, marks the level fully completed when every event succeeded, unlocks the next level
 * and pushes the save.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FPSBusGameManager : MonoBehaviour
{
    public FPSBusController bus;
    public GameObject uiEndGame;
    public Image progressBarImage;
    public SceneLoader sceneLoaderRef;

    public int numberOfEvents;
    public int numberOfSuccessfulEvents;

    private bool isEndGameSpawned;

    private void Awake()
    {
        // Level prefabs are loaded by name from Resources, so level 3 loads "Levels/Level_3". A
        // missing prefab leaves a null that makes Instantiate throw.
        GameObject levelPrefab = Instantiate(Resources.Load("Levels/Level_" + ClassroomAvatarSave.Instance.levelToLoad) as GameObject);
        FPSBusLevelCreator levelCreatorRef = levelPrefab.GetComponent<FPSBusLevelCreator>();
        // Slot 4 of the loader's disable list holds the spawned level.
        sceneLoaderRef.objectsToDisable[4] = levelPrefab;
        levelCreatorRef.progressBarImage = progressBarImage;
        levelCreatorRef.bus = bus;
        bus.levelCreatorRef = levelCreatorRef;
        AccountManager.Instance.CurrentKid.state.lastLevelPlayed = ClassroomAvatarSave.Instance.levelToLoad;

        SaveUpdate();
    }

    // Start is called before the first frame update
    void Start()
    {
        ClassroomAvatarSave.Instance.isCalterelBus = false;
    }

    public void EndGame()
    {
        // The guard makes repeated calls harmless.
        if (!isEndGameSpawned)
        {
            GoogleAnalyticsSingleton.Instance.LogEvent("FPS Bus", "Completed level - " + ClassroomAvatarSave.Instance.levelToLoad, string.Empty);
            isEndGameSpawned = true;
            Camera.main.gameObject.SetActive(false);
            GameObject endGame = Instantiate(uiEndGame);
            endGame.GetComponentInChildren<UIEndGame>().sceneLoaderRef = sceneLoaderRef;
            endGame.GetComponentInChildren<UIEndGame>().coinsToGain = 5;
            endGame.SetActive(true);
            // nbOfEvents counts the crossing tiles the level creator built.
            numberOfEvents = bus.levelCreatorRef.nbOfEvents;
            if (numberOfSuccessfulEvents >= numberOfEvents)
            {
                // Levels are numbered from 1, so level n uses index n-1.
                AccountManager.Instance.CurrentKid.state.fullyCompletedLevels[ClassroomAvatarSave.Instance.levelToLoad - 1] = true;
            }

            // This only ever raises the unlock, so replaying an earlier level never locks later
            // ones.
            if (AccountManager.Instance.CurrentKid.state.lastUnlockedLevel < ClassroomAvatarSave.Instance.levelToLoad + 1)
            {
                AccountManager.Instance.CurrentKid.state.lastUnlockedLevel = ClassroomAvatarSave.Instance.levelToLoad + 1;
            }

            SaveUpdate();
        }
    }

    /// <summary>
    /// Flags the state as changed, saves locally and starts a request chain. It runs on load and
    /// again at the end.
    /// </summary>
    private void SaveUpdate()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}
