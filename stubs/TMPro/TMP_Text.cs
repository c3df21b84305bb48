// Stand-in for TextMesh Pro texts and fonts (Unity is not available here): values are held, nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only Normal and UpperCase exist here; TextMesh Pro's enum also has Bold, Italic and other
    /// flags.
    /// </summary>
    public enum FontStyles { Normal = 0, UpperCase = 16 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        internal TMP_FontAsset(string name) { this.name = name; }
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected FontStyles m_fontStyle;

        public string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer => GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
    }
}
