// Stand-in for UnityEngine's plain asset types (Sprite, Texture, Texture2D, Font, Mesh): data
// holders; placeholder art is a blank one of these.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 1;
        public int height = 1;
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Unity's Texture2D has no parameterless constructor; its constructors take a width and
        /// height, which this stub leaves fixed at one.
        /// </summary>
        public Texture2D() { }
    }

    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public float pixelsPerUnit = 100f;
    }

    public class Font : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public int vertexCount { get { return vertices.Length; } }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
}
