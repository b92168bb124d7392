using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Job 8: the end screen: coins fly in and are saved; main menu, replay and next-game buttons.
public class EndScreenTests
{
    /// <summary>A game scene as the end screen finds it (camera, loader, touch input), then the end
    /// screen shown as the scene's game manager shows it.</summary>
    internal static UIEndGame ShowEndScreen(string endedScene, int coins)
    {
        foreach (string name in new[] { "WheelsOnTheBusMainMenu", "WheelsOnTheBusLevelSelection", "ServiceStation", "CalterelBus", "WheelsOnTheBus", "WheelsOnTheBusFPS" })
            SceneManager.Register(name, () =>
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                EndScreenScene.InputManager();
            });
        SceneManager.LoadScene(endedScene);
        SceneLoader loader = EndScreenScene.Loader(Camera.main.gameObject);
        GameObject prefab = EndScreenScene.Prefab();
        Camera.main.gameObject.SetActive(false);
        GameObject endGame = Object.Instantiate(prefab);
        endGame.GetComponentInChildren<UIEndGame>().sceneLoaderRef = loader;
        endGame.GetComponentInChildren<UIEndGame>().coinsToGain = coins;
        endGame.SetActive(true);
        return endGame.GetComponentInChildren<UIEndGame>();
    }

    [Fact]
    public void CoinsAreSavedAtOnceAndCountedAsTheyLand_StopGoesToTheMainMenu()
    {
        TestEnv.Fresh();
        UIEndGame end = ShowEndScreen("CalterelBus", 3);
        EngineLoop.Frame();
        Assert.Equal("0", end.coins.text);
        TestEnv.Restart();   // saved at once: a restart now still has the reward
        Assert.Equal(3, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.Equal(3, end.coinParent.childCount);

        EngineLoop.Run(8f);
        Assert.Equal("3", end.coins.text);
        Assert.Equal(0, end.coinParent.childCount);
        Assert.False(end.busParent.GetChild(0).GetComponent<DragableCalterelBus>().enabled);
        Assert.True(end.inAppButton.activeSelf);

        end.stopButton.Press();
        EngineLoop.Run(0.5f);
        Assert.Equal("WheelsOnTheBusMainMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>Unpaid, after each game: replay reloads it, the next-game button opens one of the
    /// two games the code names (its icon shows which), the locks show.</summary>
    [Theory]
    [InlineData("WheelsOnTheBusFPS", "ServiceStation", "CalterelBus", true)]
    [InlineData("ServiceStation", "WheelsOnTheBusLevelSelection", "CalterelBus", true)]
    [InlineData("WheelsOnTheBus", "ServiceStation", "WheelsOnTheBusLevelSelection", false)]
    [InlineData("CalterelBus", "ServiceStation", "WheelsOnTheBusLevelSelection", true)]
    public void ReplayAndNextGameLeadToTheScenesNamedForTheEndedGame(string ended, string nextOne, string nextTwo, bool retryLocked)
    {
        var icons = new System.Collections.Generic.Dictionary<string, string> {
            { "ServiceStation", "serviceStationIcon" }, { "CalterelBus", "calterelBusIcon" }, { "WheelsOnTheBusLevelSelection", "busFpsIcon" } };
        foreach (int seed in new[] { 1, 2, 3, 4 })
        {
            TestEnv.Fresh();
            Random.InitState(seed);
            ClassroomAvatarSave.Instance.levelToLoad = 3;
            UIEndGame end = ShowEndScreen(ended, 1);
            EngineLoop.Frame();
            Assert.True(end.inAppButton.activeSelf);
            Assert.Equal(retryLocked, end.retryGameLocked.activeSelf);
            string icon = end.calterelButton.transform.GetChild(0).GetComponent<Image>().sprite.name;
            Assert.Equal(icon != "busFpsIcon", end.nextGameLocked.activeSelf);
            end.calterelButton.Press();
            EngineLoop.Run(0.5f);
            string next = SceneManager.GetActiveScene().name;
            Assert.Contains(next, new[] { nextOne, nextTwo });
            Assert.Equal(icons[next], icon);

            TestEnv.Fresh();
            ClassroomAvatarSave.Instance.levelToLoad = 3;
            end = ShowEndScreen(ended, 1);
            EngineLoop.Frame();
            end.restartButton.Press();
            EngineLoop.Run(0.5f);
            Assert.Equal(ended, SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.exceptions);
        }
    }
}
