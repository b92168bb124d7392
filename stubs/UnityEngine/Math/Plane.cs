// Stand-in for UnityEngine's Plane (engine maths), written for this game's callers.
namespace UnityEngine
{
    public struct Plane
    {
    }
}
