// Stand-in for TMPro.TMP_Text: the base of TextMesh Pro text components; it holds its text and colours and draws
// nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private VertexGradient m_fontColorGradient = new VertexGradient(Color.white);

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        /// <summary>The four corner colours the text is shaded with.</summary>
        public VertexGradient colorGradient
        {
            get => m_fontColorGradient;
            set => m_fontColorGradient = value;
        }

        public void SetText(string sourceText) => text = sourceText;
    }
}
