/*
 * Raises its callbacks at the end of each Update, LateUpdate and FixedUpdate phase and then clears
 * the flag UpdateManagerFirst set, so callbacks here still see it as true.
 */
using System;
using UnityEngine;

namespace Uurnog
{
    public class UpdateManagerLast : MonoBehaviour
    {
        public Action onUpdate;
        public Action onLateUpdate;
        public Action onFixedUpdate;
        private UpdateManager updateManager;
        private void Awake()
        {
            // Needs an UpdateManager on the same GameObject, or every phase method throws.
            updateManager = GetComponent<UpdateManager>();
        }
        private void Update()
        {
            if(onUpdate != null)
            {
                onUpdate();
            }
            updateManager.isUpdate = false;
        }
        private void LateUpdate()
        {
            if(onLateUpdate != null)
            {
                onLateUpdate();
            }
            updateManager.isLateUpdate = false;
        }
        private void FixedUpdate()
        {
            if(onFixedUpdate != null)
            {
                onFixedUpdate();
            }
            updateManager.isFixedUpdate = false;
        }
    }
}
