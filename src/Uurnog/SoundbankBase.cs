/*
 * Common contract for soundbanks: a variation count and a name for each index.
 */
using UnityEngine;

namespace Uurnog
{
    public abstract class SoundbankBase : MonoBehaviour
    {
        public abstract string GetVariationName(int index);
        public abstract int GetVariationCount();
    }
}
