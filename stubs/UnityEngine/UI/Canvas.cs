// Stand-in for UnityEngine.Canvas: the root of a UI tree, with the camera a screen-space-camera
// canvas is drawn by. Nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}
