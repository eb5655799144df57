// Stand-in for the Rewired input plug-in: InputManager_Base, the scene component that holds Rewired's data files.
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public class InputManager_Base : MonoBehaviour
    {
        [SerializeField]
        private ControllerDataFiles m_DataFiles;

        /// <summary>The controller definitions (hardware maps) Rewired knows.</summary>
        public ControllerDataFiles dataFiles
        {
            get { return m_DataFiles; }
        }
    }
}
