// Stand-in for the Rewired input plug-in: controllers (Controller, Joystick, ControllerType) and the controller status event data.
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Joystick = 2,
    }

    /// <summary>An input device known to Rewired.</summary>
    public class Controller
    {
        internal readonly int id;
        private readonly string m_Name;
        private readonly Guid m_HardwareTypeGuid;
        internal bool m_IsConnected;

        internal Controller(int id, string name, Guid hardwareTypeGuid)
        {
            this.id = id;
            m_Name = name;
            m_HardwareTypeGuid = hardwareTypeGuid;
            m_IsConnected = true;
        }

        public string name
        {
            get { return m_Name; }
        }

        /// <summary>Identifies the kind of hardware (the model of the pad).</summary>
        public Guid hardwareTypeGuid
        {
            get { return m_HardwareTypeGuid; }
        }

        public bool isConnected
        {
            get { return m_IsConnected; }
        }
    }

    /// <summary>A gamepad or joystick, with its vibration motors.</summary>
    public class Joystick : Controller
    {
        private readonly float[] motorLevels;
        private readonly float[] motorDurations;

        internal Joystick(int id, string name, Guid hardwareTypeGuid, int vibrationMotorCount)
            : base(id, name, hardwareTypeGuid)
        {
            motorLevels = new float[vibrationMotorCount];
            motorDurations = new float[vibrationMotorCount];
        }

        public bool supportsVibration
        {
            get { return motorLevels.Length > 0; }
        }

        public int vibrationMotorCount
        {
            get { return motorLevels.Length; }
        }

        /// <summary>Runs a motor at a level from 0 to 1 for the given seconds.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex < 0 || motorIndex >= motorLevels.Length)
            {
                return;
            }
            motorLevels[motorIndex] = motorLevel < 0f ? 0f : motorLevel > 1f ? 1f : motorLevel;
            motorDurations[motorIndex] = duration;
        }
    }

    /// <summary>Which controller was connected or disconnected.</summary>
    public class ControllerStatusChangedEventArgs : EventArgs
    {
        private readonly int m_ControllerId;
        private readonly ControllerType m_ControllerType;

        internal ControllerStatusChangedEventArgs(int controllerId, ControllerType controllerType)
        {
            m_ControllerId = controllerId;
            m_ControllerType = controllerType;
        }

        public int controllerId
        {
            get { return m_ControllerId; }
        }

        public ControllerType controllerType
        {
            get { return m_ControllerType; }
        }
    }
}
