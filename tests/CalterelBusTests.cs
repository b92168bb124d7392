/*
 * Plays the CalterelBus game by faking the mouse frame by frame. Open registers a CalterelBusScene
 * builder under the scene name, loads it and keeps its camera in a static field. Hold, Drag,
 * Release and Tap project world points to screen positions for Input.SetMouse and then step
 * EngineLoop. The tests cover the generated road, boarding at a stop, drop-zone rules, ailments,
 * collider containment, background events and the school end screen; most end by checking that no
 * exception was logged.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The Calterel bus. The road is generated, the bus and the kids are dragged with the mouse.
public class CalterelBusTests
{
    /// <summary>
    /// Static so the input helpers can reach it; it is valid only after Open has set it.
    /// </summary>
    static Camera cam;

    static void Hold(Vector3 world, int frames = 1)
    {
        // Each frame re-sends the pressed mouse at the projected point.
        Input.SetMouse(cam.WorldToScreenPoint(world), true);
        for (int i = 0; i < frames; i++) EngineLoop.Frame();
    }

    static void Drag(Vector3 from, Vector3 to, int frames, float settle = 1f)
    {
        // The drag presses at from, then moves in frames linear steps that end exactly at to (i
        // equals frames gives t = 1), then holds for settle seconds; with frames 5 it moves in
        // fifths.
        Hold(from);
        for (int i = 1; i <= frames; i++) Hold(Vector3.Lerp(from, to, (float)i / frames));
        EngineLoop.Run(settle);
    }

    static void Release()
    {
        // Releases where the drag ended, so the drop lands there.
        Input.SetMouse(Input.mousePosition, false);
        EngineLoop.Frame();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions match within 0.01 units.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", got " + actual);
    }

    static CalterelBusScene Open(System.Func<CalterelBusScene> build)
    {
        TestEnv.Fresh();
        // Set before loading; the full test expects it cleared by the end.
        ClassroomAvatarSave.Instance.isCalterelBus = true;
        CalterelBusScene s = null;
        // The builder runs inside LoadScene, so s is filled through the closure by the time
        // LoadScene returns.
        SceneManager.Register("CalterelBus", () => s = build());
        SceneManager.LoadScene("CalterelBus");
        cam = s.cam;
        // One frame runs the new objects before the test acts.
        EngineLoop.Frame();
        return s;
    }

    [Fact]
    public void GeneratedRoad_KidDraggedAboardAtTheStop_BusDraggedToSchool_EndScreenWithTwoCoins()
    {
        Random.InitState(1);   // the rain ends at node 4
        CalterelBusScene s = Open(CalterelBusScene.Build);
        Spline spline = s.land.spline;
        DragableCalterelBus bus = s.bus;
        Assert.Equal(7, spline.nodes.Count);
        // Seven nodes over 60 units are 10 apart, so the last node lies at x 60 and node 3 at x
        // 30.
        Assert.Equal(new Vector3(60, 0, 0), spline.nodes[6].position);
        Assert.Equal(new[] { 0f, 0f, 0f, 0.8f, 0f, 0f, 0f }, spline.nodes.Select(n => n.position.y));
        Assert.Equal(102, s.land.terrainCollider.points.Length);
        Assert.True(s.land.roadExtrusion.mf.sharedMesh.vertexCount > 0);
        Assert.Equal(16, s.land.propsParent.childCount);   // 2 trees, 2 grass, 2 clouds, 3 ground and 3 sky events, a kid stop, the last stop, crossing and school
        Assert.Equal(12, s.land.rainSplashesParent.childCount);
        AvatarController kid = Assert.Single(Object.FindObjectsOfType<AvatarController>());
        // The kid is 1.2 above node 3, the offset Stop gives it; the school sits on node 5.
        Assert.Equal(spline.nodes[3].position + new Vector3(0, 1.2f), kid.transform.position);
        Assert.Equal(spline.nodes[5].position, Object.FindObjectOfType<SchoolController>().transform.position);
        Assert.True(bus.tutoHand.activeSelf);

        // First touch: the hand goes and the flag is saved. The bus follows the finger down to the ground, not into it.
        Vector3 grip = bus.transform.position;
        Drag(grip, grip + Vector3.down * 3, 5);
        Assert.False(bus.tutoHand.activeSelf);
        Assert.True(AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedCalterelBus);
        Near(new Vector3(2, 0.3f), bus.transform.position);
        Drag(grip + Vector3.down * 3, new Vector3(30, 1.5f), 30);
        Release();
        Animator doors = bus.GetComponent<Animator>();
        // Released at x 30, the bus is beside the stop on node 3, so the doors open and the kid's
        // hand shows.
        Assert.Equal(30f, bus.transform.position.x, 2);
        Assert.True(doors.GetBool("OpenDoors"));
        Assert.True(kid.GetComponent<CalterelBusDoor>().tutoHand.activeSelf);
        // Alpha 1 while the bus is still in the rain.
        Assert.Equal(1f, Shader.GetGlobalFloat("_RainGlobalAlpha"));

        // The kid dragged onto the bus boards: door slot, then the first seat.
        Vector3 kidGrip = kid.transform.position + Vector3.up * 0.6f;
        // The grip is 0.6 above the kid's pivot, and the drag vector is the door slot minus the
        // kid's position, so the pivot arrives at the door slot.
        Drag(kidGrip, kidGrip + bus.doorSlot.position - kid.transform.position, 5);
        Release();
        EngineLoop.Run(4f);
        Assert.Same(bus.transform, kid.transform.parent);
        // Local (0.6, 0.2) is Seat0, which leaves kidsBusSlots.
        Near(new Vector3(0.6f, 0.2f), kid.transform.localPosition);
        Assert.Equal(new[] { kid.gameObject }, bus.busKids);
        Assert.Equal(2, bus.kidsBusSlots.Count);
        Assert.True(doors.GetBool("CloseDoors"));
        Assert.True(AccountManager.Instance.CurrentKid.state.hasAlreadyGrabbedCalterelKids);

        // On to the school, out of the rain: the bus stops there and the kid walks in.
        Drag(bus.transform.position + Vector3.left * 1.5f, new Vector3(52, 1.5f), 30);
        Release();
        Assert.Equal(0f, Shader.GetGlobalFloat("_RainGlobalAlpha"));
        Assert.False(s.land.rainController.RainDropsGO.activeSelf);
        Assert.Equal(47.5f, bus.transform.position.x, 0);
        Vector3 atSchool = bus.transform.position + Vector3.left * 1.5f;   // lifted off the school and set back: still one end
        Drag(atSchool, atSchool + Vector3.up * 6, 10);
        Drag(atSchool + Vector3.up * 6, atSchool, 10);
        Release();
        // The long run lets the arrival play out: the kid ends inactive under the school, and the
        // bus is disabled.
        EngineLoop.Run(16f);
        Assert.False(kid.gameObject.activeSelf);
        Assert.False(bus.enabled);
        Assert.Same(Object.FindObjectOfType<SchoolController>().transform, kid.transform.parent);
        // One kid delivered gives 2 coins on the single end screen, added to the kid's currency;
        // with no kids the last test expects 0.
        Assert.Equal(2, Assert.Single(Object.FindObjectsOfType<UIEndGame>()).coinsToGain);
        Assert.Equal(2, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.False(ClassroomAvatarSave.Instance.isCalterelBus);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void GivenNodesMakeTheRoadToTheirLastNodeWithTheTreesSpreadAlongIt()
    {
        CalterelBusScene s = Open(CalterelBusScene.Build);
        // Clear empties the generated scene before custom nodes go in; 9 nodes 15 apart end at x
        // 120 (15 × 8), which collider point 99 must reach.
        s.land.Clear();
        s.land.GenerateSpline(Enumerable.Range(0, 9).Select(i => new SplineNode(new Vector3(15 * i, 0), new Vector3(15 * i + 5, 0))).ToList());
        s.land.GenerateGeometry();
        EngineLoop.Frame();
        Assert.Equal(new Vector2(120, 0), s.land.terrainCollider.points[99]);
        // A tree past x 50 shows trees spread beyond the start of the road.
        Assert.True(s.land.propsParent.Cast<Transform>().Where(t => t.name.StartsWith("Tree")).Max(t => t.position.x) > 50);
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void KidDroppedOnTheBusBoards_DroppedElsewhereSlidesBack_LeavingTheStopClosesTheDoors(bool ontoBus)
    {
        AvatarController kid = null;
        CalterelBusScene s = Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(0, 1.5f), new Vector3(0, 3, -10), 10);
            // The stop at x 1 is next to the bus at x 0, so after one frame the kid is already in
            // the door zone.
            kid = CalterelBusScene.Stop(new Vector3(1, 0.8f)).GetComponentInChildren<AvatarController>();
            return scene;
        });
        EngineLoop.Frame();
        CalterelBusDoor door = kid.GetComponent<CalterelBusDoor>();
        Assert.True(door.isInDoor);
        Vector3 start = kid.transform.position, grip = start + Vector3.up * 0.6f;
        // Toward the bus the drag ends at the door slot; otherwise it ends 6 right and 4 up, clear
        // of the bus.
        Drag(grip, grip + (ontoBus ? s.bus.doorSlot.position - start : new Vector3(6, 4)), 5);
        Assert.Equal(ontoBus, door.isInDoor);
        Release();
        EngineLoop.Run(4f);
        Assert.Equal(ontoBus, s.bus.busKids.Contains(kid.gameObject));
        Assert.Equal(ontoBus ? s.bus.transform : door.tutoHand.transform.parent, kid.transform.parent);
        if (ontoBus) return;
        Near(start, kid.transform.position);
        Assert.True(door.isInDoor);   // back beside the bus: the doors open again
        Assert.True(door.tutoHand.activeSelf);
        // Dragging the bus to x -8 takes it away from the stop, which clears isInDoor and closes
        // the doors.
        Drag(s.bus.transform.position + Vector3.left * 1.5f, new Vector3(-8, 1.5f), 10);
        Assert.False(door.isInDoor);
        Assert.True(s.bus.GetComponent<Animator>().GetBool("CloseDoors"));
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData("Boy", "", true)]
    [InlineData("Teacher", "mariaOnly", true)]
    [InlineData("Teacher", "noMariaAllowed", false)]
    [InlineData("Teacher", "kidsOnly", false)]
    [InlineData("Girl", "mariaOnly", false)]
    [InlineData("Boy", "full", false)]
    [InlineData("Teacher", "kidsOnly stay", false)]
    public void DropZoneTakesTheKidsItAllowsAndSendsTheOthersBack(string skin, string rules, bool taken)
    {
        AvatarController kid = null;
        AvatarDropZone zone = null;
        Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(-20, 1.5f), new Vector3(0, 0, -10), 10);
            kid = CalterelBusScene.Kid(null, new Vector3(2, 1), null);
            kid.SetSkin(skin);
            zone = CalterelBusScene.Go("Zone").AddComponent<AvatarDropZone>();
            // full sets maxAvatars to 0, so even an allowed Boy is refused.
            zone.maxAvatars = rules == "full" ? 0 : 1;
            zone.avatarSortingOrder = 5;
            zone.noMariaAllowed = rules.Contains("noMaria");
            zone.kidsOnly = rules.Contains("kidsOnly");
            zone.mariaOnly = rules.Contains("mariaOnly");
            // stay turns revertIfNotOkay off: a refused kid keeps its place, and TriggerDrop still
            // returns true.
            zone.revertIfNotOkay = !rules.Contains("stay");
            return scene;
        });
        bool flowGoesOn = zone.TriggerDrop(kid.gameObject);
        EngineLoop.Run(1f);
        Assert.Equal(taken, zone.avatarsInZone.Contains(kid.gameObject));
        // TriggerDrop returns false only when the kid is sent back.
        Assert.Equal(taken || rules.Contains("stay"), flowGoesOn);
        Assert.Equal(taken, !kid.GetComponentInChildren<AvatarZOrderSorter>().enabled);
        Assert.Equal(taken ? 5 : 900, kid.SpineCharacter.GetComponent<Renderer>().sortingOrder);
        bool sentBack = !taken && !rules.Contains("stay");
        // Sent back means to the origin, not to the kid's start at (2, 1).
        Assert.Equal(sentBack ? Vector3.zero : new Vector3(2, 1), kid.transform.position);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void AnAilmentAfterAFullCureStaysUntilItIsCured()
    {
        AvatarController kid = null;
        Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(-20, 1.5f), new Vector3(0, 0, -10), 10);
            kid = CalterelBusScene.Kid(null, new Vector3(2, 1), null);
            return scene;
        });
        kid.InflictAilment(AILMENTS.SICK);
        // After DoCure(3) has ended SICK, a later FEVER must stay and show its sweat slot.
        kid.DoCure(3);
        kid.InflictAilment(AILMENTS.FEVER);
        Assert.Equal(AILMENTS.FEVER, kid.GetAilment());
        Assert.NotNull(kid.SpineCharacter.GetComponent<Spine.Unity.SkeletonAnimator>().skeleton.FindSlot("HeadSicknessSweat").attachment);
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(0f, 0f, true, true)]
    [InlineData(1.5f, 0f, false, true)]
    [InlineData(0f, 5f, false, false)]
    public void ColliderContainerTellsWhetherItIsWhollyInsideAZone(float x, float y, bool inside, bool touching)
    {
        ColliderContainer box = null;
        AvatarDropZone zone = null;
        Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(-20, 1.5f), new Vector3(0, 0, -10), 10);
            zone = CalterelBusScene.Go("Zone").AddComponent<AvatarDropZone>();
            // The 3 by 3 zone spans -1.5 to 1.5: a 1 by 1 item at (0, 0) is wholly inside, at x
            // 1.5 it straddles the edge (touching, not inside), and at y 5 it is clear.
            CalterelBusScene.Box(zone.gameObject, 3, 3, true);
            GameObject entering = CalterelBusScene.Go("Item", null, new Vector3(x, y));
            CalterelBusScene.Box(entering, 1, 1, false);
            entering.AddComponent<Rigidbody2D>();
            box = entering.AddComponent<ColliderContainer>();
            return scene;
        });
        Assert.Equal(inside, box.CompletelyIntoColliderWith("AvatarDropZone"));
        Assert.Equal(touching ? zone.gameObject : null, box.Contains("AvatarDropZone"));
        Assert.Null(box.Contains("SchoolController"));
        // After one frame away, colliderList must be empty, so exits are tracked as well as
        // entries.
        box.transform.position = new Vector3(20, 20);
        EngineLoop.Frame();
        Assert.Empty(box.colliderList);
        Assert.False(box.CompletelyIntoColliderWith("AvatarDropZone"));
    }

    static void Tap(Vector3 world)
    {
        // Two held frames and a release make one click.
        Hold(world, 2);
        Release();
    }

    [Fact]
    public void HensRabbitsCloudsBirdsAndThePlaneReactToTheBusOrATap()
    {
        HenDisturb hen = null;
        RabbitHiding rabbit = null;
        CloudBirds birds = null;
        AirPlaneController plane = null;
        GameObject punchCloud = null;
        Transform drifting = null;
        CalterelBusScene s = Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(0, 1.5f), new Vector3(0, 5, -10), 12);
            hen = CalterelBusScene.Hen(new Vector3(6, 0.5f));
            rabbit = CalterelBusScene.Rabbit(new Vector3(-8, 0.5f));
            birds = CalterelBusScene.BirdCloud(new Vector3(-8, 12));
            plane = CalterelBusScene.Plane(new Vector3(8, 12));
            punchCloud = CalterelBusScene.Go("PunchCloud", null, new Vector3(0, 8));
            CalterelBusScene.Box(punchCloud, 3, 2, true);
            punchCloud.AddComponent<CloudPunchScale>();
            // The cloud starts just right of x -60, so a single frame's drift to the left carries
            // it over that point.
            drifting = CalterelBusScene.Go("Cloud", CalterelBusScene.Go("Clouds").transform, new Vector3(-59.997f, 10)).transform;
            drifting.parent.gameObject.AddComponent<CloudsMover>();
            return scene;
        });
        Assert.Equal(new Vector3(22, 10), drifting.localPosition);   // a cloud past the left edge comes back on the right
        Tap(rabbit.rabbitGO.transform.position);
        Tap(hen.henGO.transform.position);
        Tap(birds.transform.position);
        Tap(plane.transform.position);
        Assert.True(rabbit.rabbitAnimator.GetBool("JumpNormal"));
        Assert.False(rabbit.rabbitGO.GetComponent<BoxCollider2D>().enabled);
        Assert.True(hen.henAnimator.GetBool("Panic"));
        Assert.False(hen.triggerCollider.enabled);
        Assert.True(plane.airPlaneGO.activeSelf);
        // After 2.5 s the rabbit is tappable again and the hen idles at (9, -2.2), while the birds
        // are away and their trigger is off; 2 more seconds restore the hen's trigger and the
        // birds.
        EngineLoop.Run(2.5f);
        Assert.True(rabbit.rabbitGO.GetComponent<BoxCollider2D>().enabled);
        Near(new Vector3(9, -2.2f), hen.henGO.transform.position);
        Assert.True(hen.henAnimator.GetBool("Idle"));
        Assert.NotEqual(new Vector3(0, 1), birds.birds[0].transform.localPosition);
        Assert.False(birds.GetComponent<BoxCollider2D>().enabled);
        EngineLoop.Run(2f);
        Assert.True(hen.triggerCollider.enabled);
        Assert.True(birds.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new Vector3(0, 1), birds.birds[0].transform.localPosition);   // back in the cloud, their flight stopped

        // The bus scares the hen back, punches the cloud it is lifted into, and sends the rabbit to its burrow.
        Vector3 start = s.bus.transform.position;
        // The bus drives up to the hen at x 6; afterwards the hen's x scale is expected to be 1.
        Drag(start + Vector3.left * 1.5f, new Vector3(4.5f, 1.5f), 10);
        Assert.Equal(1f, hen.henGO.transform.localScale.x);
        // Only a 0.3 s settle, so the cloud's tween is caught while it is still running.
        Drag(new Vector3(4.5f, 1.5f), new Vector3(-1.5f, 8), 10, 0.3f);
        Assert.Equal(1, iTween.Count(punchCloud));
        // Setting the bus down at the rabbit's x -8 sends the rabbit walking to its burrow.
        Drag(new Vector3(-1.5f, 8), new Vector3(-9.5f, 1.5f), 10);
        Release();
        Assert.True(rabbit.rabbitAnimator.GetBool("Walk"));
        EngineLoop.Run(2f);
        Near(rabbit.target.position + Vector3.up * 0.1f, rabbit.rabbitGO.transform.position);
        // Gripped 1.5 left, the bus centre ends near x -8 from a start at 0, so Hills sit near (4,
        // 0).
        Near((start - s.bus.transform.position) * 0.5f, GameObject.Find("Hills").transform.localPosition);
        EngineLoop.Run(4f);
        Assert.False(plane.airPlaneGO.activeSelf);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void WithNoKidsAboardTheSchoolShowsTheEndScreenWithoutCoins()
    {
        CalterelBusScene s = Open(() =>
        {
            CalterelBusScene scene = CalterelBusScene.Base(new Vector3(0, 1.5f), new Vector3(0, 3, -10), 10);
            CalterelBusScene.School(new Vector3(4, 0));
            return scene;
        });
        Drag(new Vector3(-1.5f, 1.5f), new Vector3(3, 1.5f), 10);
        Release();
        // The grip dragged to x 3 would put the bus centre at 4.5, but it is expected near x 1.5,
        // short of the school.
        Assert.Equal(1.5f, s.bus.transform.position.x, 0);
        EngineLoop.Run(10f);
        Near(new Vector3(2, 1.5f), s.bus.transform.position);   // off the ground: set down at the school's bus spot
        // The camera is off, and the end screen offers 0 coins, none of them added to the kid.
        Assert.False(s.cam.gameObject.activeSelf);
        Assert.Equal(0, Object.FindObjectOfType<UIEndGame>().coinsToGain);
        Assert.Equal(0, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.Empty(Debug.exceptions);
    }
}
