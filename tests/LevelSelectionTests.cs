/*
 * Checks the level map. Open resets the state, sets how many levels are unlocked, stars level 1,
 * chooses the store mode, runs the full-version request and loads the map. It then places the
 * buttons by hand. Tests tap buttons and check the stars, locks, marker movement and which scene
 * loads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using T = BusStreetTileType;
using static FPSBusScene;

// The level map, its locks and stars, and the bus driving to the chosen level.
public class LevelSelectionTests
{
    const float dt = 0.1f;

    /// <summary>Opens the level map for a kid with these unlocks; the buttons, laid out five a row as the content's grid layout would.</summary>
    static Transform[] Open(int lastUnlocked, bool paid = false)
    {
        TestEnv.Fresh();
        KidState kid = AccountManager.Instance.CurrentKid.state;
        kid.InitializeArray();
        kid.lastUnlockedLevel = lastUnlocked;
        kid.fullyCompletedLevels[0] = true;
        AppStore.SetSellingForTests(paid);
        // Run under the chosen store mode, this request sets whether levels beyond three can open.
        // The next frame lets it finish.
        FullVersionIAP.Instance.RequestToBuyFullVersion(() => { });
        EngineLoop.Frame(dt);
        SceneManager.Register("WheelsOnTheBusLevelSelection", BuildLevelSelection);
        SceneManager.Register("WheelsOnTheBusFPS", BuildFPS);
        SceneManager.LoadScene("WheelsOnTheBusLevelSelection");
        EngineLoop.Frame(dt);
        Transform[] buttons = GameObject.Find("Content").transform.Cast<Transform>().Where(t => t.GetComponent<Button>()).ToArray();
        // Buttons go 300 apart in x and 400 down per row. For example, index 7 lands at (600,
        // -400).
        for (int i = 0; i < buttons.Length; i++) buttons[i].localPosition = V(300 * (i % 5), -400 * (i / 5), 0);
        EngineLoop.Run(2 * dt, dt);
        return buttons;
    }

    [Fact]
    public void ButtonsShowStarsAndLocks_ChosenLevelLoadsAfterTheBusDrivesToIt()
    {
        Transform[] buttons = Open(2);
        Transform bus = GameObject.Find("BusMarker").transform, content = GameObject.Find("Content").transform;
        // The map has 20 buttons. With two levels unlocked, only the first two are interactable,
        // and only level 1 shows a star.
        Assert.Equal(20, buttons.Length);
        Assert.Equal(new[] { true, false, false }, buttons.Take(3).Select(b => b.Find("Star").gameObject.activeSelf));
        Assert.Equal(new[] { true, true, false }, buttons.Take(3).Select(b => b.GetComponent<Button>().interactable));
        Assert.Equal(18, buttons.Count(b => b.GetComponent<EventTrigger>() != null));
        // The marker sits 200 below the last unlocked level's button, which is index 1.
        Assert.Equal(buttons[1].localPosition + V(0, -200, 0), bus.localPosition);
        float scroll = content.localPosition.y;

        // Defines level 1's layout before the tap, because the FPS scene is built from it.
        Level(1, Cell(T.StraightTileCrossing, 1, 2), Cell(T.SchoolEndTile, 1, 1));
        ExecuteEvents.Tap(buttons[0].gameObject);
        // The tap scrolls the content.
        Assert.NotEqual(scroll, content.localPosition.y);
        // After 2.55 s the marker has reached button 0. Half a second later, the FPS scene is
        // active with level 1.
        EngineLoop.Run(2.55f, dt);
        Assert.Equal(buttons[0].localPosition + V(0, -200, 0), bus.localPosition);
        Assert.Equal(1, AccountManager.Instance.CurrentKid.state.lastLevelPlayed);
        EngineLoop.Run(0.5f, dt);
        Assert.Equal(("WheelsOnTheBusFPS", 1), (SceneManager.GetActiveScene().name, ClassroomAvatarSave.Instance.levelToLoad));
        EngineLoop.Frame(dt);
        // Cell (1,2) becomes grid[0,1], at z -200.
        Assert.Equal(V(50, 0, -200), Object.FindObjectOfType<FPSBusLevelCreator>().gridTiles[0, 1].transform.position);
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(false, 5, 3, "plays")]
    [InlineData(false, 5, 4, "popup")]
    [InlineData(false, 2, 3, "popup")]
    [InlineData(true, 5, 5, "plays")]
    [InlineData(true, 5, 6, "locked")]
    public void LevelIsPlayableUpToTheLastUnlocked_UnpaidUpToThree(bool paid, int lastUnlocked, int level, string expected)
    {
        Transform button = Open(lastUnlocked, paid)[level - 1];
        ExecuteEvents.Tap(button.gameObject);
        EngineLoop.Frame(dt);
        // A tapped level counts as played when it becomes levelToLoad, as a popup when an
        // IapManager exists, and as locked otherwise.
        string got = ClassroomAvatarSave.Instance.levelToLoad == level ? "plays" : Object.FindObjectOfType<IapManager>() != null ? "popup" : "locked";
        Assert.Equal(expected, got);
        Assert.Empty(Debug.exceptions);
    }
}
