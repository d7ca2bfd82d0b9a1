// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, the base of UI components, and EventSystem, which dispatches nothing.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
    }
}
