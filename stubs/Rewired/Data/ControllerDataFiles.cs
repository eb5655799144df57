// Stand-in for the Rewired input plug-in: ControllerDataFiles, the asset that lists the known joystick hardware maps.
using System;
using Rewired.Data.Mapping;
using UnityEngine;

namespace Rewired.Data
{
    public class ControllerDataFiles : ScriptableObject
    {
        [SerializeField]
        private HardwareJoystickMap[] m_HardwareJoystickMaps = new HardwareJoystickMap[0];

        /// <summary>The map for the joystick hardware with this guid, or null when it is unknown.</summary>
        public HardwareJoystickMap GetHardwareJoystickMap(Guid joystickGuid)
        {
            if (m_HardwareJoystickMaps == null)
            {
                return null;
            }
            foreach (HardwareJoystickMap map in m_HardwareJoystickMaps)
            {
                if (map != null && map.m_HardwareTypeGuid == joystickGuid)
                {
                    return map;
                }
            }
            return null;
        }
    }
}
