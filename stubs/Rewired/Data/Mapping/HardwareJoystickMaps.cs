// Stand-in for the Rewired input plug-in: the joystick hardware map and the template map it refers to.
using System;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    /// <summary>How one model of joystick maps to Rewired, with the templates it fits.</summary>
    [Serializable]
    public class HardwareJoystickMap
    {
        [SerializeField]
        internal Guid m_HardwareTypeGuid;

        [SerializeField]
        private Guid[] m_TemplateGuids = new Guid[0];

        public Guid[] TemplateGuids
        {
            get { return m_TemplateGuids; }
        }
    }

    /// <summary>A controller template (a kind of pad layout) that hardware maps can fit.</summary>
    public class HardwareJoystickTemplateMap : ScriptableObject
    {
        [SerializeField]
        private Guid m_Guid;

        public Guid Guid
        {
            get { return m_Guid; }
        }
    }
}
