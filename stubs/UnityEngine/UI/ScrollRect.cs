// Stand-in for Unity's UnityEngine.UI.ScrollRect: keeps its content and scroll position; scrolls nothing by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; }

        // There is no scroll velocity to stop.
        public void StopMovement() { }
    }
}
