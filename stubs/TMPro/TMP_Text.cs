// Stand-in for TextMeshPro (namespace TMPro): TMP_Text and its TextMeshProUGUI component,
// TMP_FontAsset, and the text info the game reads (words, characters, per-character vertex colours). Nothing is drawn: the "mesh" is the textInfo built from the text, as TMP builds
// it on ForceMeshUpdate or, after a property change, before the frame is drawn (here LateUpdate).
using System.Text;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public abstract class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        [SerializeField] Color m_fontColor = Color.white;
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public Material fontMaterial;
        public bool havePropertiesChanged = true;
        TMP_TextInfo m_textInfo;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; havePropertiesChanged = true; }
        }

        public Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; havePropertiesChanged = true; }
        }

        public float alpha
        {
            get { return m_fontColor.a; }
            set { m_fontColor.a = value; havePropertiesChanged = true; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null) m_textInfo = new TMP_TextInfo(this);
                return m_textInfo;
            }
        }

        void Awake()
        {
            ForceMeshUpdate();
        }

        void LateUpdate()
        {
            if (havePropertiesChanged) ForceMeshUpdate();
        }

        /// <summary>Rebuilds textInfo from the text: every character gets 4 vertices at vertexIndex
        /// (whitespace too, though not visible), all coloured in the text's colour. A word is a run of
        /// non-whitespace characters without its leading and trailing punctuation. The arrays are larger
        /// than the counts, as TMP's are: entries past the counts are empty.</summary>
        public void ForceMeshUpdate()
        {
            havePropertiesChanged = false;
            TMP_TextInfo info = textInfo;
            string s = m_text;
            int capacity = 8;
            while (capacity < s.Length + 1) capacity *= 2;
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[capacity];
            info.wordInfo = new TMP_WordInfo[capacity < 16 ? 16 : capacity];
            info.meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { colors32 = new Color32[capacity * 4] } };
            Color32 vertexColor = m_fontColor;
            for (int i = 0; i < s.Length; i++)
            {
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = s[i],
                    index = i,
                    isVisible = !char.IsWhiteSpace(s[i]),
                    materialReferenceIndex = 0,
                    vertexIndex = i * 4,
                };
                for (int v = 0; v < 4; v++) info.meshInfo[0].colors32[i * 4 + v] = vertexColor;
            }

            info.wordCount = 0;
            int start = 0;
            while (start < s.Length)
            {
                while (start < s.Length && char.IsWhiteSpace(s[start])) start++;
                int end = start;
                while (end < s.Length && !char.IsWhiteSpace(s[end])) end++;
                int first = start, last = end - 1;
                while (first <= last && char.IsPunctuation(s[first])) first++;
                while (last >= first && char.IsPunctuation(s[last])) last--;
                if (first <= last)
                {
                    info.wordInfo[info.wordCount++] = new TMP_WordInfo
                    {
                        textComponent = this,
                        firstCharacterIndex = first,
                        lastCharacterIndex = last,
                        characterCount = last - first + 1,
                    };
                }
                start = end;
            }
        }

        /// <summary>Sends the changed vertex data to the mesh; with nothing drawn, the colours stay
        /// in textInfo.meshInfo where the caller put them.</summary>
        public void UpdateVertexData()
        {
        }
    }

    /// <summary>A text drawn on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int wordCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_WordInfo[] wordInfo = new TMP_WordInfo[16];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[32] } };

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }
}
