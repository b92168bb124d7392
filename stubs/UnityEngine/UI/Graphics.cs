// Stand-in for UnityEngine.UI's graphics (Graphic, Text, Image): the values a UI element shows,
// kept on a RectTransform object; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public virtual void SetNativeSize() { }
    }

    public class Text : Graphic
    {
        static Font arial;

        public string text = "";
        // A Text made in the editor starts with the built-in Arial font.
        public Font font = arial ?? (arial = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf"));
        public int fontSize = 14;
        public bool resizeTextForBestFit;

        public Text() { color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f); }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        /// <summary>Sizes the element to its sprite's pixels (at the canvas's 100 pixels per unit).</summary>
        public override void SetNativeSize()
        {
            if (sprite == null) return;
            float scale = 100f / sprite.pixelsPerUnit;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width * scale, sprite.rect.height * scale);
        }
    }
}
