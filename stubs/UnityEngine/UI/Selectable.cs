// Stand-in for Unity's UnityEngine.UI.Selectable, Button and Toggle: keep their state; nothing is clicked through them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}
