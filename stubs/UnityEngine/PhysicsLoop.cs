// Stand-in for the physics and input parts of Unity's player loop: the hooks EngineLoop calls at
// each fixed step (bodies move, then trigger callbacks), at the end of each frame (one-frame input
// flags clear) and on Reset.
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void PhysicsStep()
        {
            Physics2D.Simulate(Time.fixedDeltaTime);
            Physics.Simulate();
        }

        static partial void InputEndFrame() { Input.EndFrame(); }

        static partial void ResetModules()
        {
            Input.Reset();
            SystemInfo.deviceType = DeviceType.Desktop;
            Physics2D.ResetContacts();
            Physics.ResetContacts();
        }
    }
}
