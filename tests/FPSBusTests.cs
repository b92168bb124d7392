/*
 * Drives the first-person bus scene end to end. Play resets the environment, lays out a level from
 * tile cells, loads the FPS scene with a fixed step and a seeded random, then stores the bus
 * controller and the kid state in static fields that every helper reads. Play must therefore run
 * before any helper. Input is simulated by touches at the screen projection of named objects, and
 * each finger change advances one frame. Until steps frames while its condition is false, failing
 * on timeout or whenever the progress bar decreases.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using T = BusStreetTileType;
using static FPSBusScene;

// First-person driving through a level built from its tile layout, on a tablet (touches).
public class FPSBusTests
{
    /// <summary>
    /// Serves both as the fixed physics step and as the length of every simulated frame, so one
    /// Finger call advances 0.1 s of game time.
    /// </summary>
    const float dt = 0.1f;
    /// <summary>
    /// The last screen point of the steering finger, kept so that the finger can later be released
    /// at the same place.
    /// </summary>
    static Vector2 held;
    static FPSBusController bus;
    static KidState kid;

    static void Play(int level, int seed, params BusStreetTiles[] cells)
    {
        TestEnv.Fresh();
        AccountManager.Instance.CurrentKid.state.InitializeArray();   // as the main menu did on the way here
        SystemInfo.deviceType = DeviceType.Handheld;
        Time.fixedDeltaTime = dt;
        Level(level, cells);
        SceneManager.Register("WheelsOnTheBusFPS", BuildFPS);
        ClassroomAvatarSave.Instance.levelToLoad = level;
        // With a given seed the crossings draw the same events on every run, so each test's
        // expectations stay reproducible.
        UnityEngine.Random.InitState(seed);   // the events the crossings draw
        SceneManager.LoadScene("WheelsOnTheBusFPS");
        // Two frames let the scene's start-up run before the bus controller is looked up.
        EngineLoop.Run(2 * dt, dt);
        bus = Object.FindObjectOfType<FPSBusController>();
        kid = AccountManager.Instance.CurrentKid.state;
    }

    /// <summary>
    /// The point is recomputed on every call, so a touch follows an object that moves or a camera
    /// that turns.
    /// </summary>
    static Vector2 At(string name) { return Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position); }
    static void Finger(int id, Vector2 p, bool down) { Input.SetTouch(id, p, down); EngineLoop.Frame(dt); }
    /// <summary>
    /// A tap is finger 0 down for one frame and up the next. Steer uses finger 1 instead, so the
    /// wheel can stay held while other buttons are tapped.
    /// </summary>
    static void Touch(string name) { Finger(0, At(name), true); Finger(0, At(name), false); }

    /// <summary>Holds the steering wheel turned by the angle (positive: to the left).</summary>
    static void Steer(float degrees)
    {
        // The finger first goes 80 px above the wheel centre, then moves to that offset rotated
        // about the screen z axis. With 40 the offset swings counter-clockwise, toward the left.
        // The finger stays down until it is released at held.
        Vector2 up = new Vector2(0, 80);
        Finger(1, At("Wheel") + up, true);
        Finger(1, held = At("Wheel") + (Vector2)(Quaternion.Euler(0, 0, degrees) * up), true);
    }

    static void Until(Func<bool> done, float seconds = 90)
    {
        // The condition is checked before each frame. bar holds the value from before the frame
        // and is compared after it. With the default 90 s and dt 0.1, that allows about 900
        // frames.
        for (float end = Time.time + seconds, bar = bus.progressBar.value; !done(); bar = bus.progressBar.value, EngineLoop.Frame(dt))
        {
            Assert.True(Time.time < end, "timed out");
            Assert.True(bus.progressBar.value >= bar, "the progress bar went back");
        }
    }

    /// <summary>
    /// The bus position along the current tile's local z axis. Values such as -8 or -30 mark that
    /// the bus is close to the tile's event.
    /// </summary>
    static float Z() { return bus.currentTile.transform.InverseTransformPoint(bus.transform.position).z; }
    static float Speed() { return bus.splineWalker.speed; }
    /// <summary>
    /// Returns the count of good pins, then the count of bad pins, among the direct children of UI.
    /// </summary>
    static int[] Pins() { return new[] { "GoodPin(Clone)", "BadPin(Clone)" }.Select(n => GameObject.Find("UI").transform.Cast<Transform>().Count(t => t.name == n)).ToArray(); }

    [Fact]
    public void LevelIsBuilt_BusDrivesThroughEveryEvent_LevelEndsAtTheSchool()
    {
        // Cell coordinates are one-based: cell (1,5) ends up in grid[0,4] and cell (2,2) in
        // grid[1,1].
        Play(2, 8, Cell(T.StraightTileCrossing, 1, 5, 0, BusStreetTileWeather.Stormy), Cell(T.StraightTileCrossing, 1, 4),
            Cell(T.StraightTileCrossing, 1, 3), Cell(T.RightCurveTile, 1, 2), Cell(T.IntersectionTile, 2, 2, 90, 0, 0, 1), Cell(T.SchoolEndTile, 2, 1));
        FPSBusEngine engine = bus.engineRef;
        GameObject[,] grid = bus.levelCreatorRef.gridTiles;
        FPSBusTile intersection = grid[1, 1].GetComponent<FPSBusTile>();
        // Each grid row lies 100 units further along negative z: index 4 gives -500, and index 1
        // gives -200 in the level-selection test.
        Assert.Equal(V(50, 0, -500), grid[0, 4].transform.position);
        Assert.Equal(90f, grid[1, 1].transform.eulerAngles.y, 3);
        // A grid of 2 by 5 holds 10 cells. Six are filled, which leaves four empty cells.
        Assert.Equal(4, Object.FindObjectsOfType<FakeSignRandomizer>().Length);   // the empty cells
        Assert.Same(Goals[0], intersection.intersectionLeftSign.sprite);
        Assert.Contains(intersection.intersectionRightSign.sprite, Goals.Skip(1));
        Assert.Equal(Color.yellow, bus.GetComponent<BusCustomization>().hullMeshes[0].material.GetColor("_Color04"));
        Assert.True(bus.isRaining);

        Touch("Start");
        EngineLoop.Run(5, dt);
        // About 5 s after Start, the bus has settled at its cruising speed of 2.5.
        Assert.Equal(2.5f, Speed());
        Material glass = bus.dirtyWindshield.GetComponent<MeshRenderer>().material;
        float dirt = glass.color.a;
        FPSBusWipers wipers = GameObject.Find("Wipers").GetComponent<FPSBusWipers>();
        wipers.enabled = false;   // switched off, they take no touch
        Touch("Wipers");
        Assert.True(wipers.wiperCollider.enabled);
        wipers.enabled = true;
        Touch("Wipers");
        EngineLoop.Run(1.4f, dt);
        // The windshield must have started out dirty, and a wipe must lower its alpha by more than
        // 0.05.
        Assert.True(dirt > 0.05f && glass.color.a < dirt - 0.05f);
        // Passing the green light on the first crossing brings the currency to 2.
        Until(() => kid.currentKidCurrency == 2);   // the green light passed

        // grid[0,3] is cell (1,4), the second crossing.
        Until(() => bus.currentTile.gameObject == grid[0, 3] && Z() > -8);
        Touch("Stop");   // at the red light: the animals cross
        Until(() => Speed() == 0 && kid.currentKidTraficLightsProgression == 1 && !engine.isStalled);
        Touch("Start");
        EngineLoop.Run(3, dt);
        // A second Start while driving raises the speed to 5.5 within 5 s.
        Touch("Start");   // boost
        Until(() => Speed() == 5.5f, 5);
        // From that boost, the bus must still come to a full stop within 4 s, and by then the
        // brake sound has ended.
        EngineLoop.Run(0.85f, dt);
        Touch("Stop");
        EngineLoop.Run(4, dt);
        Assert.Equal(0f, Speed());
        Assert.False(bus.brakeSound.isPlaying);
        Touch("Start");

        Until(() => bus.currentTile.gameObject == grid[0, 2] && Z() > -8);
        // Saved so that the end of the test can check that the bar went past this point.
        float bar = bus.progressBar.value;
        Touch("Stop");   // at the child: the child comes aboard
        // Taking the child aboard raises the currency from 2 to 6.
        Until(() => kid.currentKidPanelProgression == 1 && !engine.isStalled && kid.currentKidCurrency == 6);
        Assert.Equal(1f, GameObject.Find("Kid").GetComponent<SplineWalker>().progress);
        Assert.False(bus.isRaining || bus.rainParticles.activeSelf);
        Touch("Start");

        // On the right curve the bus waits, stopped and with its engine off, until it is steered.
        Until(() => bus.currentTile.isRightCurve && !engine.IsStarted && Speed() == 0);
        // A positive angle steers left, which is the wrong way on a right curve.
        Steer(40);
        EngineLoop.Run(1, dt);
        Assert.False(engine.IsStarted);   // the wrong way
        Finger(1, held, false);
        Steer(-40);
        // The steering is held until the bus is past 60% of the curve's spline.
        Until(() => engine.IsStarted && bus.splineWalker.progress > 0.6f);
        Finger(1, held, false);
        Until(() => bus.currentTile == intersection);
        // Turning left here takes the side whose sign shows Goals[0], and this counts as a good
        // path.
        Steer(40);
        Until(() => kid.currentKidRightPath == 1);
        Finger(1, held, false);
        // grid[1,0] is cell (2,1), the school.
        Until(() => bus.currentTile.gameObject == grid[1, 0] && Z() > -30);
        Assert.True(bus.progressBar.value > bar);
        Touch("Stop");   // in front of the school
        EngineLoop.Run(6.5f, dt);
        Assert.True(grid[1, 0].GetComponent<FPSBusTile>().endTileChilds[2].GetComponent<Animator>().GetBool("StartWalking"));
        // The end screen offers 5 coins for this run, and three good pins and no bad ones are
        // shown.
        Assert.Equal(5, Object.FindObjectOfType<UIEndGame>().coinsToGain);
        Assert.Equal(new[] { 3, 0 }, Pins());
        Assert.Empty(Debug.exceptions);
        // kid is read again after Restart, so the asserts check the state that was saved rather
        // than the object held before.
        TestEnv.Restart();
        kid = AccountManager.Instance.CurrentKid.state;
        // The totals are 11 coins, last unlocked level 3, and level 2 fully completed, since
        // fullyCompletedLevels is indexed by level minus one.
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
        Play(3, 0, Cell(T.IntersectionTile, 2, 2, 0, 0, leftAdd, rightAdd), Cell(T.SchoolEndTile, 1, 2, 270));
        kid.currentKidRightPath = before;
        FPSBusTile tile = bus.levelCreatorRef.gridTiles[1, 1].GetComponent<FPSBusTile>();
        IntersectionBezierSwitcher switcher = tile.GetComponentInChildren<IntersectionBezierSwitcher>();
        // The good side is the one that has no extra tiles.
        Assert.Equal((leftAdd == 0, leftAdd != 0), (tile.isLeftPathGood, tile.isRightPathGood));
        Assert.Same(Goals[0], leftAdd == 0 ? tile.intersectionLeftSign.sprite : tile.intersectionRightSign.sprite);

        Touch("Start");
        // Early steering happens while the bus is still approaching. Late steering waits until the
        // bus has no spline, which means it is halted at the crossroads.
        Until(() => early ? Z() > -35 : bus.splineWalker.spline == null);   // late: the bus stops at the crossroads
        Steer(steer);
        Until(() => bus.splineWalker.spline == (steer > 0 ? switcher.leftSpline : switcher.rightSpline) && Speed() > 0);
        // The path length is 2 plus the extra tiles of the chosen side. For example, the third row
        // steers right with rightAdd 0, which gives 2. The last row takes the good side but
        // expects the count to stay at 5.
        Assert.Equal((after, 2 + (steer > 0 ? leftAdd : rightAdd)), (kid.currentKidRightPath, bus.currentPathTiles));
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(1, 0, false, true, 1, true, 2)]
    [InlineData(1, 0, true, true, 5, false, 5)]
    [InlineData(3, 1, false, false, 1, false, 4)]
    [InlineData(3, 1, true, false, 3, true, 4)]
    public void LevelEndUnlocksTheNextLevel_StarOnlyWhenEveryEventSucceeded(int level, int seed, bool stopAtLight, bool stopAtSchool, int unlocked, bool star, int unlockedAfter)
    {
        Play(level, seed, Cell(T.StraightTileCrossing, 1, 2, 0, BusStreetTileWeather.Snowy), Cell(T.SchoolEndTile, 1, 1));
        // Set after Play, so the scene starts from the default unlock. The second row starts at 5
        // and still expects 5 afterwards.
        kid.lastUnlockedLevel = unlocked;
        Assert.True(bus.isSnowing && bus.snowParticles.activeSelf);
        Touch("Start");
        Until(() => Z() > -8);   // at the light: green on level 1, red with animals waiting on level 3
        if (stopAtLight)
        {
            Touch("Stop");
            Until(() => Speed() == 0);
            EngineLoop.Run(1, dt);
            Until(() => !bus.engineRef.isStalled);
            Touch("Start");
        }
        Until(() => bus.currentTile.gameObject == bus.levelCreatorRef.gridTiles[0, 0] && Z() > -30);
        if (stopAtSchool) Touch("Stop");   // else on to the dead end
        // Allows up to 40 s for the end screen, whether the bus stopped at the school or drove on.
        Until(() => Object.FindObjectOfType<UIEndGame>() != null, 40);
        // Exactly one pin is shown: a good pin with the star, a bad pin without it.
        Assert.Equal(star ? new[] { 1, 0 } : new[] { 0, 1 }, Pins());
        Assert.Equal((star, unlockedAfter), (kid.fullyCompletedLevels[level - 1], kid.lastUnlockedLevel));
        Assert.Empty(Debug.exceptions);
    }
}
