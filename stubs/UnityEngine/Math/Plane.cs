// Stand-in for UnityEngine's Plane (engine maths), written for this game's callers.
namespace UnityEngine
{
    // The points p with Dot(normal, p) + distance == 0.
    public struct Plane
    {
    }
}
