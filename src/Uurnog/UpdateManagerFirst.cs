/*
 * Marks the start of each Update, LateUpdate and FixedUpdate phase on the UpdateManager, then
 * raises the matching callbacks; UpdateManagerLast clears the flags.
 */
using System;
using UnityEngine;

namespace Uurnog
{
    public class UpdateManagerFirst : MonoBehaviour
    {
        public Action onUpdate;
        public Action onLateUpdate;
        public Action onFixedUpdate;
        private UpdateManager updateManager;
        private void Awake()
        {
            // Must sit on the same GameObject as the UpdateManager, or the phase methods fail on a
            // null reference.
            updateManager = GetComponent<UpdateManager>();
        }
        private void Update()
        {
            updateManager.isUpdate = true;
            if(onUpdate != null)
            {
                onUpdate();
            }
        }
        private void LateUpdate()
        {
            updateManager.isLateUpdate = true;
            if(onLateUpdate != null)
            {
                onLateUpdate();
            }
        }
        private void FixedUpdate()
        {
            updateManager.isFixedUpdate = true;
            if(onFixedUpdate != null)
            {
                onFixedUpdate();
            }
        }
    }
}
