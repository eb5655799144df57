/*
 * Finds the DestructableBase above this object, searching inactive objects too, on first access
 * and caches it.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class DestructArea : MonoBehaviour
    {
        private DestructableBase _destructable;

        public DestructableBase destructable
        {
            get
            {
                // A null result is not kept, so later reads search again.
                if (this._destructable == null)
                {
                    this._destructable = HierarchyTools.GetComponentInParentIncludingInactive<DestructableBase>(this.transform, true);
                }
                return this._destructable;
            }
        }
    }
}
