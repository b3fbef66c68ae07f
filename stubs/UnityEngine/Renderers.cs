// Stand-in for UnityEngine's Renderer, SpriteRenderer, LineRenderer, Sprite and Material (Unity engine; not
// rebuilt here): nothing is drawn; each holds the values it is given. Sprite and Material have a public
// constructor so the Player can make blank placeholders for the art.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public Material sharedMaterial;
        public int rendererPriority;
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public Vector2 size;
    }

    public partial class LineRenderer : Renderer
    {
        // A new line has two points, as Unity gives it.
        private Vector3[] _positions = { new Vector3(0, 0, 0), new Vector3(0, 0, 1) };

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public partial class Sprite : Object
    {
        public Rect rect { get; }
        public Vector2 pivot { get; }        // in pixels from the rect's corner
        public float pixelsPerUnit { get; }

        // A blank placeholder (for the Player): a sprite of rect's size, pivot at its centre.
        public Sprite(string name, Rect rect, float pixelsPerUnit = 100f)
        {
            this.name = name;
            this.rect = rect;
            pivot = new Vector2(rect.width / 2, rect.height / 2);
            this.pixelsPerUnit = pixelsPerUnit;
        }
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

        // A blank placeholder (for the Player and the UI stand-ins).
        public Material(string name) { this.name = name; }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetVector(string name, Vector4 value) => _vectors[name] = value;
        public Vector4 GetVector(string name) => _vectors.TryGetValue(name, out var v) ? v : default;
    }
}
