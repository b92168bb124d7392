using System.Linq;
using UnityEngine;
using Xunit;

// The service station: plug and charge, pump the tyres, wash the bus; all full starts the engine.
public class ServiceStationTests
{
    static Vector3 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    static void Tap(Vector3 world)
    {
        Input.SetMouse(Screen(world), true);
        EngineLoop.Frame();
        Input.SetMouse(Screen(world), false);
        EngineLoop.Frame();
    }

    // Holds the mouse from the first point through the others, `steps` frames per leg, then lets go.
    static void Drag(int steps, params Vector3[] path)
    {
        Input.SetMouse(Screen(path[0]), true);
        EngineLoop.Frame();
        for (int leg = 1; leg < path.Length; leg++)
            for (int i = 1; i <= steps; i++)
            {
                Input.SetMouse(Screen(Vector3.Lerp(path[leg - 1], path[leg], i / (float)steps)), true);
                EngineLoop.Frame();
            }
        Input.SetMouse(Screen(path[path.Length - 1]), false);
        EngineLoop.Frame();
    }

    static float Alpha(ServiceStationScene s) { return s.bus.dirtMeshFilters.SelectMany(f => f.mesh.colors).Average(c => c.a); }

    [Fact]
    public void BrokenBusIsChargedPumpedAndWashed_ThenTheEngineStartsAndTheEndScreenComes()
    {
        TestEnv.Fresh();
        var s = ServiceStationScene.Load(EndScreenScene.Prefab());
        EngineLoop.Run(0.5f);
        BusMaintenance bus = s.bus;
        Assert.Equal((0f, 0f, 0f), (bus.electricityLevel, bus.waterLevel, bus.airLevel));
        Assert.Equal(0f, s.gauges.ElectricGaugeFill.localScale.x);
        Assert.Equal(0f, s.gauges.WaterGaugeFill.localScale.x);
        Assert.Equal(0f, s.gauges.AirGaugeFill.localScale.x);
        Assert.Equal(100f, bus.tiresRenderer[1].GetBlendShapeWeight(0));
        Assert.Equal(0.7f, bus.tireColliders[1].radius);
        Assert.Equal(0f, Alpha(s));
        Assert.Equal(120f, bus.hatchCapGo.transform.localEulerAngles.y, 2);

        // The plug is dragged along its cord to the socket and snaps in; five taps on the charger fill the battery.
        Drag(10, s.plug.transform.position, new Vector3(-2, 1.5f, 0), s.socket.transform.position);
        EngineLoop.Run(0.2f);
        Assert.True(bus.ChargerIsPlugged);
        Assert.False(s.charger.unpluggedIconGO.activeSelf);
        for (int tap = 1; tap <= 5; tap++)
        {
            Tap(s.charger.transform.position);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.2f * tap, bus.electricityLevel, 4);
        }
        Assert.Equal(1f, s.gauges.ElectricGaugeFill.localScale.x, 4);
        Assert.True(s.gauges.ElectricGaugeFXs[0].activeSelf);
        Assert.Single(AnalyticsService.hits, h => h.action == "Fully Charged");
        EngineLoop.Run(1.5f);
        Assert.False(bus.ChargerIsPlugged);
        Assert.Equal(new Vector3(-6, 0, 0), s.plug.transform.position);
        Assert.Equal(0f, bus.hatchCapGo.transform.localEulerAngles.y, 2);

        // Ten strokes of the pump fill the tyres.
        for (int stroke = 1; stroke <= 10; stroke++)
        {
            Tap(s.pump.transform.position);
            EngineLoop.Run(0.8f);
            Assert.Equal(0.1f * stroke, bus.airLevel, 4);
            Assert.Equal(100f - 10f * stroke, bus.tiresRenderer[0].GetBlendShapeWeight(0), 3);
            Assert.Equal(0.7f + 0.02f * stroke, bus.tireColliders[1].radius, 4);
        }
        Assert.True(s.gauges.AirGaugeFXs[0].activeSelf);
        Tap(s.pump.transform.position);
        Assert.True(s.pump.animator.GetBool("Full"));

        // The washer sweeps the bus along its line until the dirt is off.
        int cleanBus = AccountManager.Instance.CurrentKid.state.currentKidCleanBus;
        Vector3 home = s.washer.transform.position;
        Drag(60, home, new Vector3(-5, -1, 0), new Vector3(5, -1, 0), new Vector3(-5, -1, 0));
        Assert.True(bus.IsClean);
        Assert.True(Alpha(s) >= 0.9f);
        Assert.Equal(1f, bus.waterLevel);
        Assert.Equal(1f, s.gauges.WaterGaugeFill.localScale.x);

        // A second after the last gauge the engine starts; the kid's clean-bus count goes up and is saved;
        // then the end screen comes with 3 coins in place of the scene's camera.
        EngineLoop.Run(1.1f);
        Assert.All(bus.GetComponents<WheelJoint2D>(), w => Assert.True(w.useMotor && w.motor.motorSpeed == -2000f));
        Assert.Equal(cleanBus + 1, AccountManager.Instance.CurrentKid.state.currentKidCleanBus);
        GameObject sceneCamera = Camera.main.gameObject;
        EngineLoop.Run(3.6f);
        UIEndGame end = Object.FindObjectOfType<UIEndGame>();
        Assert.Equal(3, end.coinsToGain);
        Assert.Same(s.sceneLoader, end.sceneLoaderRef);
        Assert.False(sceneCamera.activeSelf);
        Assert.Equal("serviceStationIcon", end.restartButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite.name);
        TestEnv.Restart();
        Assert.Equal(cleanBus + 1, AccountManager.Instance.CurrentKid.state.currentKidCleanBus);
        Assert.Equal(3, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>Only all three gauges full start the engine, a second later and once; the gauges show the levels.</summary>
    [Theory]
    [InlineData(1f, 0.95f, 1f, true)]
    [InlineData(0.8f, 1f, 1f, false)]
    [InlineData(1f, 0.89f, 1f, false)]
    [InlineData(1f, 1f, 0.9f, false)]
    public void TheEngineStartsASecondAfterAllThreeGaugesAreFull(float electricity, float water, float air, bool starts)
    {
        TestEnv.Fresh();
        var s = ServiceStationScene.Load();
        EngineLoop.Frame();
        s.bus.ChargeBattrery(electricity);
        s.bus.InflateTires(air, 0f);
        s.bus.Clean(water);
        Assert.Equal(electricity, s.gauges.ElectricGaugeFill.localScale.x);
        Assert.Equal(water > 0.9f ? 1f : water, s.gauges.WaterGaugeFill.localScale.x);
        Assert.Equal(air, s.gauges.AirGaugeFill.localScale.x);
        WheelJoint2D wheel = s.bus.GetComponent<WheelJoint2D>();
        EngineLoop.Run(0.9f);
        Assert.False(wheel.useMotor);
        EngineLoop.Run(0.2f);
        Assert.Equal(starts, wheel.useMotor);
        s.bus.ChargeBattrery(0f);
        EngineLoop.Run(1.1f);
        Assert.Equal(starts ? 1 : 0, AccountManager.Instance.CurrentKid.state.currentKidCleanBus);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>From 0.9 the water level snaps to 1 and the bus counts as clean, once: the shine fades in.</summary>
    [Theory]
    [InlineData(0.89f, 0.89f, 0.89f, false)]
    [InlineData(0.9f, 1f, 0.9f, true)]
    [InlineData(0.95f, 1f, 1f, true)]
    public void WaterCountsAsFullFrom09_AndTheBusIsCleanedOnce(float cleanness, float level, float gaugeShown, bool clean)
    {
        TestEnv.Fresh();
        var s = ServiceStationScene.Load();
        EngineLoop.Frame();
        s.bus.Clean(cleanness);
        s.bus.Clean(cleanness);
        Assert.Equal(level, s.bus.waterLevel);
        Assert.Equal(gaugeShown, s.gauges.WaterGaugeFill.localScale.x);
        Assert.Equal(clean, s.bus.IsClean);
        Assert.Equal(clean ? 1 : 0, AnalyticsService.hits.Count(h => h.action == "Cleaned Bus"));
        ParticleSystem sparkles = s.bus.reflectGO.GetComponentInChildren<ParticleSystem>(true);
        EngineLoop.Run(1.5f);
        Assert.Equal(clean, s.bus.reflectGO.activeSelf);
        Assert.Equal(clean, sparkles.isPlaying);
        EngineLoop.Run(1.7f);
        Assert.Equal(clean ? 1f : 0f, s.bus.reflectRenderer.material.GetFloat("_Value"));
        Assert.False(sparkles.isPlaying);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void TheJetWashesTheDirtNearIt_AndTheWaterGaugeShowsTheAverage()
    {
        TestEnv.Fresh();
        var s = ServiceStationScene.Load();
        EngineLoop.Run(0.5f);
        Drag(10, s.washer.transform.position, new Vector3(-3, -1, 0), new Vector3(-3, -1, 0));
        Mesh left = s.bus.dirtMeshFilters[0].mesh, right = s.bus.dirtMeshFilters[1].mesh;
        Assert.Equal(1f, left.colors[System.Array.IndexOf(left.vertices, new Vector3(-3, 0, -0.5f))].a);
        Assert.Equal(0f, left.colors[System.Array.IndexOf(left.vertices, new Vector3(-4, 0.5f, -0.5f))].a);
        Assert.All(right.colors.Where((c, i) => right.vertices[i].x >= 1f), c => Assert.Equal(0f, c.a));
        Assert.Equal(Alpha(s), s.bus.waterLevel, 4);
        Assert.Equal(s.bus.waterLevel, s.gauges.WaterGaugeFill.localScale.x, 4);
        Assert.InRange(s.bus.waterLevel, 0.01f, 0.5f);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void EachChargeStepAddsAFifth_UnpluggedTapsAndAFullBatteryAreRefused()
    {
        TestEnv.Fresh();
        var s = ServiceStationScene.Load();
        EngineLoop.Run(0.5f);
        Vector3 home = s.plug.transform.position, socket = s.socket.transform.position;

        // A tap with nothing plugged in only shows the unplugged state.
        Tap(s.charger.transform.position);
        EngineLoop.Run(1.3f);
        Assert.True(s.charger.animator.GetBool("Unplugged"));
        Assert.True(s.charger.unpluggedIconGO.activeSelf);
        Assert.Equal(0f, s.bus.electricityLevel);
        Assert.DoesNotContain(AnalyticsService.hits, h => h.action == "Fully Charged");

        // Plugged in, a tap charges 0.2 a quarter second later while the wire lights up; the pump waits.
        Drag(5, home, socket);
        EngineLoop.Run(0.2f);
        Tap(s.charger.transform.position);
        EngineLoop.Run(0.15f);
        Assert.Equal(0f, s.bus.electricityLevel);
        Assert.False(s.pump.enabled);
        Assert.False(s.charger.GetComponent<BoxCollider2D>().enabled);
        EngineLoop.Run(0.1f);
        Assert.Equal(0.2f, s.bus.electricityLevel);
        Assert.Equal(0.2f, s.charger.chargeLevelTransform.localScale.x);
        Assert.True(s.pump.enabled);
        Assert.True(s.charger.GetComponent<BoxCollider2D>().enabled);
        EngineLoop.Run(0.3f);
        Assert.Equal(1f, s.charger.animateWire.wireRenderer.material.GetFloat("_Mask"));

        // Still plugged when the battery is filled otherwise, a tap charges no more and the charger still takes taps.
        s.bus.ChargeBattrery(0.8f);
        Tap(s.charger.transform.position);
        EngineLoop.Run(1.5f);
        Assert.Equal(1f, s.bus.electricityLevel);
        Assert.True(s.charger.GetComponent<BoxCollider2D>().enabled);

        // Touching the plugged plug unplugs it; let go away from the socket, it goes back.
        Drag(5, s.plug.transform.position, new Vector3(0, -1, 0));
        Assert.False(s.bus.ChargerIsPlugged);
        Assert.Equal("plugOff", s.plug.plugSpriteRenderer.sprite.name);
        EngineLoop.Run(0.6f);
        Assert.Equal(home, s.plug.transform.position);

        // A full battery takes no plug and no charge.
        Drag(5, home, socket);
        EngineLoop.Run(0.6f);
        Assert.False(s.bus.ChargerIsPlugged);
        Assert.Equal(home, s.plug.transform.position);
        s.charger.animator.ResetTrigger("Unplugged");
        Tap(s.charger.transform.position);
        EngineLoop.Run(0.5f);
        Assert.True(s.charger.animator.GetBool("Unplugged"));
        Assert.Equal(1f, s.bus.electricityLevel);
        Assert.DoesNotContain(AnalyticsService.hits, h => h.action == "Fully Charged");
        Assert.Empty(Debug.exceptions);
    }
}
