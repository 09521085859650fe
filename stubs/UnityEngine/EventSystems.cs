// Stand-in for UnityEngine.EventSystems and UnityEngine.Events (Unity's UI event system): holders, no pointer raycasts.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        private void OnDisable()
        {
            if (current == this)
            {
                // Stays null even with another EventSystem enabled; Unity would make that one
                // current.
                current = null;
            }
        }
    }

    public abstract class AbstractEventData
    {
        public virtual void Reset()
        {
        }
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }

    public class TouchInputModule : MonoBehaviour
    {
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }
}
