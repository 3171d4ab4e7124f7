// Stand-in for TextMeshPro (TMPro): TextMeshProUGUI, a Graphic holding text. No font or glyph
// layout: a mesh rebuild makes one character info per character (visible unless white space,
// four vertices each, one material) and the vertex colours from the graphic's colour, then raises
// OnPreRenderText. It runs on ForceMeshUpdate, or at the end of a frame after the text or colour
// changed while the component is enabled.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public class TextMeshProUGUI : Graphic
    {
        [SerializeField] string m_text = "";
        [NonSerialized] bool m_Dirty = true;
        [NonSerialized] TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        static TextMeshProUGUI() { Engine.EndOfFrame += RebuildChanged; }

        public event Action<TMP_TextInfo> OnPreRenderText;
        public TMP_TextInfo textInfo => m_TextInfo;

        public string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value; SetVerticesDirty(); }
        }
        public void SetText(string sourceText) => text = sourceText;
        public override void SetVerticesDirty() => m_Dirty = true;

        public void ForceMeshUpdate() => Rebuild();

        static void RebuildChanged()
        {
            foreach (var t in Engine.allComponents.OfType<TextMeshProUGUI>().ToArray())
                if (t.m_Dirty && UiStandIn.Live(t)) t.Rebuild();
        }

        void Rebuild()
        {
            m_Dirty = false;
            var s = m_text ?? "";
            var info = m_TextInfo;
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[s.Length];
            for (int i = 0; i < s.Length; i++)
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = s[i],
                    isVisible = !char.IsWhiteSpace(s[i]),
                    vertexIndex = 4 * i,
                    materialReferenceIndex = 0
                };
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = Enumerable.Repeat((Color32)color, 4 * s.Length).ToArray() } };
            OnPreRenderText?.Invoke(info);
        }
    }
}
