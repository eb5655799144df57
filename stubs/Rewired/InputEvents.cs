// Stand-in for the Rewired input plug-in: the input event types (InputActionEventData, InputActionEventType, UpdateLoopType).
namespace Rewired
{
    public enum UpdateLoopType
    {
        Update = 0,
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        ButtonJustReleased,
    }

    /// <summary>What an input event delegate receives: the action the event is about.</summary>
    public struct InputActionEventData
    {
        private readonly string m_ActionName;

        internal InputActionEventData(string actionName)
        {
            m_ActionName = actionName;
        }

        public string actionName
        {
            get { return m_ActionName; }
        }
    }
}
