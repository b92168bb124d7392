/*
 * Tests the end screen that a game manager instantiates when a game ends. `ShowEndScreen`
 * registers the scenes it can lead to, loads the ended one and makes a `SceneLoader` that disables
 * the scene camera. It then instantiates the end-screen prefab with its own camera and activates
 * it after the coins are set. The tests count the coins as they land and follow the stop, replay
 * and next-game buttons to the scene they load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The end screen: coins fly in and are saved; main menu, replay and next-game buttons.
public class EndScreenTests
{
    /// <summary>The ended game's scene (camera, loader, touch input), then the end screen shown as
    /// its game manager shows it.</summary>
    internal static UIEndGame ShowEndScreen(string endedScene, int coins)
    {
        // Every reachable scene gets the same builder, a main camera plus the touch input manager,
        // so any navigation target can load.
        foreach (string name in new[] { "WheelsOnTheBusMainMenu", "WheelsOnTheBusLevelSelection", "ServiceStation", "CalterelBus", "WheelsOnTheBus", "WheelsOnTheBusFPS" })
            SceneManager.Register(name, () =>
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                EndScreenScene.InputManager();
            });
        SceneManager.LoadScene(endedScene);
        SceneLoader loader = EndScreenScene.Loader(Camera.main.gameObject);
        GameObject prefab = EndScreenScene.Prefab();
        // The scene camera is turned off before the end screen appears so the end screen's own
        // camera becomes the main one.
        Camera.main.gameObject.SetActive(false);
        UIEndGame end = Object.Instantiate(prefab).GetComponentInChildren<UIEndGame>();
        end.sceneLoaderRef = loader;
        end.coinsToGain = coins;
        // The coin count is set before the root is activated so the value is in place when the
        // screen starts.
        end.transform.root.gameObject.SetActive(true);
        return end;
    }

    [Fact]
    public void CoinsAreSavedAtOnceAndCountedAsTheyLand_StopGoesToTheMainMenu()
    {
        TestEnv.Fresh();
        UIEndGame end = ShowEndScreen("CalterelBus", 3);
        EngineLoop.Frame();
        TestEnv.Restart();   // saved at once: a restart now still has the reward
        Assert.Equal(3, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        // One coin object is spawned per coin to gain.
        Assert.Equal(3, end.coinParent.childCount);
        var shown = new List<string> { end.coins.text };
        // Runs 240 frames and records the counter text only when it changes, so each value appears
        // once.
        for (int i = 0; i < 240; i++)
        {
            EngineLoop.Frame();
            if (shown[shown.Count - 1] != end.coins.text) shown.Add(end.coins.text);
        }
        // The counter climbs one per landed coin, and every coin object is gone afterwards.
        Assert.Equal(new[] { "0", "1", "2", "3" }, shown);
        Assert.Equal(0, end.coinParent.childCount);
        // The bus shown on the end screen cannot be dragged.
        Assert.False(end.busParent.GetChild(0).GetComponent<DragableCalterelBus>().enabled);

        end.stopButton.Press();
        EngineLoop.Run(0.5f);
        Assert.Equal("WheelsOnTheBusMainMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>Unpaid: replay reloads the ended game, next-game opens one of the two games the code
    /// names for it (its icon shows which), the locks show.</summary>
    [Theory]
    [InlineData("WheelsOnTheBusFPS", "ServiceStation", "CalterelBus", true)]
    [InlineData("ServiceStation", "WheelsOnTheBusLevelSelection", "CalterelBus", true)]
    [InlineData("WheelsOnTheBus", "ServiceStation", "WheelsOnTheBusLevelSelection", false)]
    [InlineData("CalterelBus", "ServiceStation", "WheelsOnTheBusLevelSelection", true)]
    public void ReplayAndNextGameLeadToTheScenesNamedForTheEndedGame(string ended, string nextOne, string nextTwo, bool retryLocked)
    {
        // Maps the next-game icon's sprite name to the scene the button should open.
        var icons = new Dictionary<string, string> { { "serviceStationIcon", "ServiceStation" }, { "calterelBusIcon", "CalterelBus" }, { "busFpsIcon", "WheelsOnTheBusLevelSelection" } };
        // Each seed drives `Random`, which the next-game choice depends on; even seeds press
        // replay and odd seeds press next-game.
        foreach (int seed in new[] { 1, 2, 3, 4 })
        {
            TestEnv.Fresh();
            Random.InitState(seed);
            ClassroomAvatarSave.Instance.levelToLoad = 3;
            UIEndGame end = ShowEndScreen(ended, 1);
            EngineLoop.Frame();
            Assert.True(end.inAppButton.activeSelf);
            Assert.Equal(retryLocked, end.retryGameLocked.activeSelf);
            // The next-game button's first child holds the icon `Image`, whose sprite tells which
            // scene was chosen.
            string next = icons[end.calterelButton.transform.GetChild(0).GetComponent<Image>().sprite.name];
            Assert.Contains(next, new[] { nextOne, nextTwo });
            // The next-game lock shows unless the chosen target is the level selection.
            Assert.Equal(next != "WheelsOnTheBusLevelSelection", end.nextGameLocked.activeSelf);
            bool replay = seed % 2 == 0;
            (replay ? end.restartButton : end.calterelButton).Press();
            EngineLoop.Run(0.5f);
            Assert.Equal(replay ? ended : next, SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.exceptions);
        }
    }
}
