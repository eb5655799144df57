// Stand-in for the Unity engine: the event system (pointer events sent to handler components).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;

        // The most recently enabled event system, as in the engine.
        public static EventSystem current
        {
            get { return currentSystem; }
            set { currentSystem = value; }
        }

        void OnEnable()
        {
            currentSystem = this;
        }

        void OnDisable()
        {
            if (currentSystem == this)
            {
                currentSystem = null;
            }
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, whereas Unity's BaseEventData keeps it to
        /// reach the current input module and selection.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
