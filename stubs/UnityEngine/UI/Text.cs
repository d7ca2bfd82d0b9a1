// Stand-in for Unity's UnityEngine.UI.Text: keeps its text; draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        // Like Unity's, null is kept as "".
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
