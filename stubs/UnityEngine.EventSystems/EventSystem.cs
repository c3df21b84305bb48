// Stand-in for UnityEngine.EventSystems (Unity is not available here).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => selected;

        /// <summary>
        /// This stub only stores the object; Unity also sends deselect and select events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        void OnEnable()
        {
            if (current == null) current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
