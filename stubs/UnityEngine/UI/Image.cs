// Stand-in for Unity's UnityEngine.UI.Image: keeps its sprites and fill amount; draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        // Like Unity's: reads back the override when one is set, else the sprite.
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        public override void SetNativeSize() { }
    }
}
