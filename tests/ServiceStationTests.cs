using System.Linq;
using UnityEngine;
using Xunit;

// Job 10: the service station: plug and charge, pump the tyres, wash the bus; all full starts the engine.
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
        var s = ServiceStationScene.Load();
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
        EngineLoop.Run(1.5f);
        Assert.False(bus.ChargerIsPlugged);
        Assert.Equal(new Vector3(-6, 0, 0), s.plug.transform.position);
        Assert.Equal(0f, bus.hatchCapGo.transform.localEulerAngles.y, 2);

        // Ten strokes of the pump fill the tyres.
        for (int stroke = 1; stroke <= 10; stroke++)
        {
            Tap(s.pump.transform.position);
            EngineLoop.Run(0.8f);
        }
        Assert.True(bus.airLevel >= 1f);
        Assert.Equal(0f, bus.tiresRenderer[0].GetBlendShapeWeight(0));
        Assert.Equal(0.9f, bus.tireColliders[0].radius, 4);
        Assert.True(s.gauges.AirGaugeFXs[0].activeSelf);

        // The washer sweeps the bus along its line until the dirt is off.
        int cleanBus = AccountManager.Instance.CurrentKid.state.currentKidCleanBus;
        Vector3 home = s.washer.transform.position;
        Drag(60, home, new Vector3(-5, -1, 0), new Vector3(5, -1, 0), new Vector3(-5, -1, 0));
        Assert.True(bus.IsClean);
        Assert.True(Alpha(s) >= 0.9f);
        Assert.Equal(1f, bus.waterLevel);
        Assert.Equal(1f, s.gauges.WaterGaugeFill.localScale.x);

        // A second after the last gauge the engine starts; the kid's clean-bus count goes up and is saved.
        EngineLoop.Run(1.1f);
        Assert.All(bus.GetComponents<WheelJoint2D>(), w => Assert.True(w.useMotor && w.motor.motorSpeed == -2000f));
        Assert.Equal(cleanBus + 1, AccountManager.Instance.CurrentKid.state.currentKidCleanBus);
        TestEnv.Restart();
        Assert.Equal(cleanBus + 1, AccountManager.Instance.CurrentKid.state.currentKidCleanBus);
        Assert.Empty(Debug.exceptions);
    }
}
