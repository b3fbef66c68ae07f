// Stand-in for TextMesh Pro's text components (TextMesh Pro, a Unity package; not rebuilt here): the text is kept,
// and textInfo is built from it as the mesh would be, one character per shown character (rich-text tags left out),
// each visible (non-blank) character owning four vertices coloured with the text's colour. Nothing is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags { Colors32 = 16 }

    public partial struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public partial struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public partial class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public partial class TMP_Text : MaskableGraphic
    {
        static readonly Regex Tag = new Regex("<[^<>]*>");

        string _text = "";
        public float fontSize = 36f;
        [NonSerialized] TMP_TextInfo _textInfo;

        public string text
        {
            get => _text;
            set { _text = value ?? ""; ForceMeshUpdate(); }
        }

        public TMP_TextInfo textInfo => _textInfo ??= Build();

        // Rebuilds textInfo from the text; vertex colours changed since are thrown away, as in TextMesh Pro.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => _textInfo = Build();

        // Would upload the changed vertex data to the mesh; there is no mesh to draw here.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        TMP_TextInfo Build()
        {
            string shown = Tag.Replace(_text, "");
            var info = new TMP_TextInfo { characterCount = shown.Length };
            // Like TextMesh Pro, the arrays are larger than the count.
            info.characterInfo = new TMP_CharacterInfo[Math.Max(8, shown.Length + 1)];
            int visible = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                bool isVisible = !char.IsWhiteSpace(shown[i]);
                info.characterInfo[i] = new TMP_CharacterInfo { isVisible = isVisible, vertexIndex = visible * 4 };
                if (isVisible) visible++;
            }
            Color32 c = color.ToColor32();
            var colors = new Color32[visible * 4];
            for (int i = 0; i < colors.Length; i++) colors[i] = c;
            info.meshInfo[0].colors32 = colors;
            return info;
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
