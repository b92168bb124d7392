using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using T = BusStreetTileType;
using static FPSBusScene;

// Job 7: first-person driving through a level built from its tile layout.
public class FPSBusTests
{
    const float dt = 0.1f;
    static Vector2 held;

    internal static FPSBusController Play(int level, int seed, params BusStreetTiles[] cells)
    {
        TestEnv.Fresh();
        AccountManager.Instance.CurrentKid.state.InitializeArray();   // as the main menu did on the way here
        SystemInfo.deviceType = DeviceType.Handheld;
        Time.fixedDeltaTime = dt;
        Level(level, cells);
        SceneManager.Register("WheelsOnTheBusFPS", () => BuildFPS());
        ClassroomAvatarSave.Instance.levelToLoad = level;
        UnityEngine.Random.InitState(seed);
        SceneManager.LoadScene("WheelsOnTheBusFPS");
        EngineLoop.Run(2 * dt, dt);
        return UnityEngine.Object.FindObjectOfType<FPSBusController>();
    }

    static Vector2 At(string name) { return Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position); }

    internal static void Touch(string name)
    {
        Vector2 p = At(name);
        Input.SetTouch(0, p, true); EngineLoop.Frame(dt);
        Input.SetTouch(0, p, false); EngineLoop.Frame(dt);
    }

    /// <summary>Holds the steering wheel turned by the angle (positive: to the left).</summary>
    internal static void Steer(float degrees)
    {
        Vector2 c = At("Wheel"), up = new Vector2(0, 80);
        Input.SetTouch(1, c + up, true); EngineLoop.Frame(dt);
        held = c + (Vector2)(Quaternion.Euler(0, 0, degrees) * up);
        Input.SetTouch(1, held, true); EngineLoop.Frame(dt);
    }

    internal static void Release() { Input.SetTouch(1, held, false); EngineLoop.Frame(dt); }

    internal static void Until(Func<bool> done, float seconds = 90)
    {
        for (float end = Time.time + seconds; !done(); EngineLoop.Frame(dt)) Assert.True(Time.time < end, "timed out");
    }

    static float Z(FPSBusController bus) { return bus.currentTile.transform.InverseTransformPoint(bus.transform.position).z; }

    [Fact]
    public void LevelIsBuilt_BusDrivesThroughEveryEvent_LevelEndsAtTheSchool()
    {
        FPSBusController bus = Play(2, 8, Cell(T.StraightTileCrossing, 1, 5, 0, BusStreetTileWeather.Stormy), Cell(T.StraightTileCrossing, 1, 4),
            Cell(T.StraightTileCrossing, 1, 3), Cell(T.RightCurveTile, 1, 2), Cell(T.IntersectionTile, 2, 2, 90, 0, 0, 1), Cell(T.SchoolEndTile, 2, 1));
        KidState kid = AccountManager.Instance.CurrentKid.state;
        FPSBusEngine engine = bus.engineRef;
        GameObject[,] grid = bus.levelCreatorRef.gridTiles;
        Assert.Equal(V(50, 0, -500), grid[0, 4].transform.position);
        Assert.Equal(90f, grid[1, 1].transform.eulerAngles.y, 3);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<FakeSignRandomizer>().Length);
        FPSBusTile intersection = grid[1, 1].GetComponent<FPSBusTile>();
        Assert.True(intersection.isLeftPathGood);
        Assert.Same(Goals[0], intersection.intersectionLeftSign.sprite);
        Assert.NotNull(intersection.intersectionRightSign.sprite);
        Assert.NotSame(Goals[0], intersection.intersectionRightSign.sprite);
        Assert.True(bus.isRaining);

        Touch("Start");
        Until(() => engine.splineWalker.speed >= 2.5f);
        EngineLoop.Run(3, dt);
        Assert.Equal(2.5f, engine.splineWalker.speed);
        Material glass = bus.dirtyWindshield.GetComponent<MeshRenderer>().material;
        float dirt = glass.color.a;
        Assert.True(dirt > 0.05f);
        Touch("Wipers");
        EngineLoop.Run(1.4f, dt);
        Assert.True(glass.color.a < dirt - 0.05f, "wiped " + glass.color.a + " " + dirt);

        Until(() => kid.currentKidCurrency == 2);   // the green light passed
        Until(() => bus.currentTile.gameObject == grid[0, 3] && Z(bus) > -8);
        Touch("Stop");
        Until(() => engine.splineWalker.speed == 0 && kid.currentKidTraficLightsProgression == 1);
        Until(() => !engine.isStalled);
        Touch("Start");
        EngineLoop.Run(3, dt);
        Touch("Start");   // boost
        Until(() => engine.splineWalker.speed == 5.5f, 5);
        EngineLoop.Run(0.85f, dt);
        Touch("Stop");
        EngineLoop.Run(4, dt);
        Assert.Equal(0f, engine.splineWalker.speed);
        Assert.False(bus.brakeSound.isPlaying);
        Touch("Start");

        Until(() => bus.currentTile.gameObject == grid[0, 2] && Z(bus) > -8);
        float bar = bus.progressBar.value;
        Touch("Stop");
        Until(() => kid.currentKidPanelProgression == 1 && !engine.isStalled && kid.currentKidCurrency == 6);
        Assert.Equal(1f, GameObject.Find("Kid").GetComponent<SplineWalker>().progress);
        Assert.False(bus.isRaining || bus.rainParticles.activeSelf);
        Touch("Start");

        Until(() => bus.currentTile.isRightCurve && !engine.IsStarted && engine.splineWalker.speed == 0);
        Steer(40);
        EngineLoop.Run(1, dt);
        Assert.False(engine.IsStarted);
        Release();
        Steer(-40);
        Until(() => engine.IsStarted && bus.splineWalker.progress > 0.6f, 60);
        Release();
        Until(() => bus.currentTile == intersection);
        Steer(40);
        Until(() => kid.currentKidRightPath == 1, 30);
        Release();
        Until(() => bus.currentTile.gameObject == grid[1, 0] && Z(bus) > -30);
        Assert.True(bus.progressBar.value > bar, bus.progressBar.value + " " + bar);
        Touch("Stop");
        EngineLoop.Run(6.5f, dt);
        Assert.True(grid[1, 0].GetComponent<FPSBusTile>().endTileChilds[2].GetComponent<Animator>().GetBool("StartWalking"));
        Assert.Equal(5, UnityEngine.Object.FindObjectOfType<UIEndGame>().coinsToGain);
        Assert.Equal(11, kid.currentKidCurrency);
        Transform ui = GameObject.Find("UI").transform;
        Assert.Equal(new[] { 3, 0 }, new[] { "GoodPin(Clone)", "BadPin(Clone)" }.Select(n => ui.Cast<Transform>().Count(t => t.name == n)));
        Assert.Equal(3, kid.lastUnlockedLevel);
        Assert.Empty(Debug.exceptions);
        TestEnv.Restart();
        kid = AccountManager.Instance.CurrentKid.state;
        Assert.Equal((11, 3, true), (kid.currentKidCurrency, kid.lastUnlockedLevel, kid.fullyCompletedLevels[1]));
    }

    [Theory]
    [InlineData(0, 1, 40, true, 0, 1)]
    [InlineData(0, 1, -40, false, 0, 0)]
    [InlineData(2, 0, -40, true, 0, 1)]
    [InlineData(2, 0, 40, false, 0, 0)]
    [InlineData(0, 1, 40, false, 5, 5)]
    public void GoodSignOnTheSideWithoutExtraTiles_TheTurnTakenPicksThePathAndCountsWhenGood(int leftAdd, int rightAdd, float steer, bool early, int before, int after)
    {
        FPSBusController bus = Play(3, 0, Cell(T.IntersectionTile, 2, 2, 0, 0, leftAdd, rightAdd), Cell(T.SchoolEndTile, 1, 2, 270));
        KidState kid = AccountManager.Instance.CurrentKid.state;
        kid.currentKidRightPath = before;
        FPSBusTile tile = bus.levelCreatorRef.gridTiles[1, 1].GetComponent<FPSBusTile>();
        IntersectionBezierSwitcher switcher = tile.GetComponentInChildren<IntersectionBezierSwitcher>();
        Assert.Equal((leftAdd == 0, leftAdd != 0), (tile.isLeftPathGood, tile.isRightPathGood));
        Assert.Same(Goals[0], leftAdd == 0 ? tile.intersectionLeftSign.sprite : tile.intersectionRightSign.sprite);

        Touch("Start");
        Until(() => early ? Z(bus) > -35 : bus.splineWalker.spline == null);
        Steer(steer);
        Until(() => bus.splineWalker.spline == (steer > 0 ? switcher.leftSpline : switcher.rightSpline) && bus.splineWalker.speed > 0);
        Release();
        Assert.Equal(after, kid.currentKidRightPath);
        Assert.Equal(2 + (steer > 0 ? leftAdd : rightAdd), bus.currentPathTiles);
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(1, 0, false, true, 1, true, 2)]
    [InlineData(1, 0, true, true, 5, false, 5)]
    [InlineData(3, 1, false, false, 1, false, 4)]
    [InlineData(3, 1, true, false, 3, true, 4)]
    public void LevelEndUnlocksTheNextLevel_StarOnlyWhenEveryEventSucceeded(int level, int seed, bool stopAtLight, bool stopAtSchool, int unlocked, bool star, int unlockedAfter)
    {
        FPSBusController bus = Play(level, seed, Cell(T.StraightTileCrossing, 1, 2), Cell(T.SchoolEndTile, 1, 1));
        KidState kid = AccountManager.Instance.CurrentKid.state;
        kid.lastUnlockedLevel = unlocked;
        GameObject[,] grid = bus.levelCreatorRef.gridTiles;
        Touch("Start");
        Until(() => Z(bus) > -8);
        if (stopAtLight)
        {
            Touch("Stop");
            Until(() => bus.splineWalker.speed == 0);
            EngineLoop.Run(1, dt);
            Until(() => !bus.engineRef.isStalled);
            Touch("Start");
        }
        Until(() => bus.currentTile.gameObject == grid[0, 0] && Z(bus) > -30);
        if (stopAtSchool) Touch("Stop");
        Until(() => UnityEngine.Object.FindObjectOfType<UIEndGame>() != null, 40);
        Transform ui = GameObject.Find("UI").transform;
        Assert.Equal(new[] { star ? 1 : 0, star ? 0 : 1 }, new[] { "GoodPin(Clone)", "BadPin(Clone)" }.Select(n => ui.Cast<Transform>().Count(t => t.name == n)));
        Assert.Equal((star, unlockedAfter), (kid.fullyCompletedLevels[level - 1], kid.lastUnlockedLevel));
        Assert.Empty(Debug.exceptions);
    }
}
