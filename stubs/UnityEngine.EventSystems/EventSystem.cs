// Stand-in for UnityEngine.EventSystems (Unity UI package): UIBehaviour, EventSystem (keeps the selected object) and BaseEventData; no pointer raycasts.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            selectedObject = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
        }

        public GameObject selectedObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>As in Unity: the last EventSystem that was enabled.</summary>
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }
    }
}
