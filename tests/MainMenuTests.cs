/*
 * Drives the main menu scene through simulated button presses, clicks and touches, then checks
 * scene objects, the analytics hits and which scene is active. Each test calls TestEnv.Fresh, then
 * changes any state the load should see, such as the kid's saved flag or the device type, and only
 * then calls MainMenuScene.Load. Time moves only through EngineLoop.Frame or EngineLoop.Run, so
 * each timing assertion sits at a known elapsed time. Every test that can raise an error ends by
 * requiring Debug.exceptions to be empty.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The main menu: bus, locks, mute, the nursery rhyme through SceneLoader, taps on the scene.
public class MainMenuTests
{
    [Fact]
    public void FirstLaunchShowsTheBusAndLocks_MuteToggles_TapsFeedBack_NurseryRhymeLoadsInSpectatorMode()
    {
        TestEnv.Fresh();
        MainMenuScene scene = MainMenuScene.Load();
        KidState state = AccountManager.Instance.CurrentKid.state;
        Assert.Equal("Kid", AccountManager.Instance.CurrentKid.firstname);
        // A fresh kid's sticker and level lists must hold exactly as many entries as their
        // declared counts.
        Assert.Equal(state.numberOfStickers, state.doorStickers.Count);
        Assert.Equal(state.numberOfStickers, state.stickerPositions.Count);
        Assert.Equal(state.NumberOfLevels, state.fullyCompletedLevels.Count);

        // The bus is taken as the first child of busParent; the later click and analytics checks
        // rely on this object.
        GameObject bus = scene.busParent.GetChild(0).gameObject;
        Assert.False(bus.GetComponent<DragableCalterelBus>().enabled);
        Assert.Equal(LayerMask.NameToLayer("UI"), bus.layer);
        // Assert.All passes on an empty array, so this only checks motors on whatever wheel joints
        // the bus has.
        Assert.All(bus.GetComponents<WheelJoint2D>(), w => Assert.True(w.useMotor));
        // On a first launch, each paid mode shows its lock, and the unlock button is shown.
        foreach (GameObject locked in new[] { scene.menu.lockedCalterel, scene.menu.lockedService, scene.menu.lockedCustom, scene.menu.unlockButton })
            Assert.True(locked.activeSelf);
        foreach (string paid in new[] { "Calterel", "Service", "Custom" })
            Assert.False(scene.ButtonNamed(paid).interactable);
        Assert.True(scene.ButtonNamed("Restore").gameObject.activeSelf);   // hidden on Android only
        // Press is called on a button that was just shown to be non-interactable; the logo's wheel
        // sprite must still be set afterwards.
        scene.ButtonNamed("Calterel").Press();
        Assert.NotNull(scene.logo.wheels.sprite);

        // Mute stops the song and swaps the sprite; unmute restarts it.
        Assert.True(scene.menu.wheelsOnTheBusSong.isPlaying);
        scene.ButtonNamed("Mute").Press();
        Assert.False(scene.menu.wheelsOnTheBusSong.isPlaying);
        // While muted, the button shows the sprite that offers to unmute.
        Assert.Equal("unmute", scene.menu.muteButtonImage.sprite.name);
        scene.ButtonNamed("Mute").Press();
        Assert.True(scene.menu.wheelsOnTheBusSong.isPlaying);
        Assert.Equal("mute", scene.menu.muteButtonImage.sprite.name);

        // A click where the bus stand (sorting order 5) covers the tree (1) goes to the bus: it
        // bounces and locks for its duration; the tree keeps its birds.
        Vector3 overlap = new Vector3(-0.5f, -2, 0);
        MainMenuScene.Click(overlap);
        // An upward vertical velocity is the bounce; the iTween component on busParent exists
        // while the bounce runs.
        Assert.True(bus.GetComponent<Rigidbody2D>().velocity.y > 0);
        Assert.NotNull(scene.busParent.GetComponent<iTween>());
        // This second click falls inside the bounce, so it must not add another BusParent hit.
        MainMenuScene.Click(overlap);
        Assert.Single(AnalyticsService.hits, h => h.action == "BusParent");
        // The tree's collider stays enabled; a tree click would disable it, as the drag test
        // relies on.
        Assert.True(scene.tree.GetComponent<BoxCollider2D>().enabled);
        // After one second the bounce lock has ended, so the third click counts as the second hit.
        EngineLoop.Run(1f);
        MainMenuScene.Click(overlap);
        Assert.Equal(2, AnalyticsService.hits.Count(h => h.action == "BusParent"));
        // First play: spectator mode; SceneLoader clicks, hides the menu, shows loading, then loads.
        scene.ButtonNamed("NurseryRhyme").Press();
        // A fresh kid has not played the rhyme, so the first play is in spectator mode.
        Assert.True(ClassroomAvatarSave.Instance.isSpectatorMode);
        Assert.Equal("OneShotAudio_sfx/ButtonClick", SoundManager.Instance.LastOneShotAudioGameObject.name);
        // Timeline traced here: at 0.1 s the menu is still shown; at 0.2 s it is hidden and the
        // loading UI exists, but the menu scene is still active; by 0.45 s WheelsOnTheBus is
        // loaded.
        EngineLoop.Run(0.1f);
        Assert.True(scene.menu.gameObject.activeSelf);
        EngineLoop.Run(0.1f);
        Assert.False(scene.menu.gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("UILoading(Clone)"));
        Assert.Equal(MainMenuScene.Name, SceneManager.GetActiveScene().name);
        EngineLoop.Run(0.25f);
        Assert.Equal("WheelsOnTheBus", SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>
    /// Not yet played gives spectator mode; already played gives the interactive song. Half a
    /// second covers the 0.45 s load traced in the first test.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void TheNurseryRhymeIsInteractiveOnceAlreadyPlayed(bool alreadyPlayed, bool spectator)
    {
        TestEnv.Fresh();
        // Set before Load, so the menu reads this flag when it is built.
        AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus = alreadyPlayed;
        MainMenuScene scene = MainMenuScene.Load();
        scene.ButtonNamed("NurseryRhyme").Press();
        EngineLoop.Run(0.5f);
        Assert.Equal(spectator, ClassroomAvatarSave.Instance.isSpectatorMode);
        Assert.Equal("WheelsOnTheBus", SceneManager.GetActiveScene().name);
    }

    /// <summary>A release counts as a click only within 5% of the screen width (1920) of the press.</summary>
    [Theory]
    [InlineData(0f, true)]
    [InlineData(96f, true)]
    [InlineData(97f, false)]
    [InlineData(400f, false)]
    public void TheTreeClicksOnlyWhenReleasedNearWhereItWasPressed(float drag, bool clicked)
    {
        TestEnv.Fresh();
        MainMenuScene scene = MainMenuScene.Load();
        // The press lands at world point (2.5, 0), which the test treats as the tree.
        Vector3 press = Camera.main.WorldToScreenPoint(new Vector3(2.5f, 0, 0));
        // There are three frames: press at the start point, hold at the drag offset, then release
        // at that offset.
        foreach (var (at, held) in new[] { (0f, true), (drag, true), (drag, false) })
        {
            Input.SetMouse(press + new Vector3(at, 0, 0), held);
            EngineLoop.Frame();
        }
        // A tree click disables its collider, so a disabled collider means the click counted. For
        // example, 0.05 × 1920 = 96, so a release 96 px away still counts, and one 97 px away does
        // not.
        Assert.Equal(clicked, !scene.tree.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void OnATablet_AFingerBrushingOverTheTreeShakesIt_ALaterTapOnTheBusStandReachesOnlyTheBus()
    {
        TestEnv.Fresh();
        // Set before Load, so the scene is built in its handheld setup.
        SystemInfo.deviceType = DeviceType.Handheld;
        MainMenuScene scene = MainMenuScene.Load();
        // Both flags let a finger that slides onto the tree trigger it, and let a touch-down count
        // as a click.
        scene.tree.canBeTriggeredOver = scene.tree.onTouchDownClick = true;
        // The finger goes down at (5, 3), slides while held to (2, 0) over the tree, then lifts
        // there.
        foreach (var (x, y, down) in new[] { (5f, 3f, true), (2f, 0f, true), (2f, 0f, false) })
        {
            Input.SetTouch(0, Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)), down);
            EngineLoop.Frame();
        }
        EngineLoop.Run(3.5f);   // the birds are back
        Vector2 stand = Camera.main.WorldToScreenPoint(new Vector3(-3, -2.5f, 0));   // clear of the tree
        Input.SetTouch(0, stand, true);
        EngineLoop.Frame();
        Input.SetTouch(0, stand, false);
        EngineLoop.Run(0.1f);
        // Exactly one hit for each: the slide shook the tree once, and the later tap on the stand
        // reached only the bus.
        Assert.Single(AnalyticsService.hits, h => h.action == "Tree birds");
        Assert.Single(AnalyticsService.hits, h => h.action == "BusParent");
        Assert.Empty(Debug.exceptions);
    }
}
