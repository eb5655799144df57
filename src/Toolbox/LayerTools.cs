using UnityEngine;

namespace Toolbox
{
    /// <summary>
    /// Tools for manipulating Unity layers.
    /// </summary>
    public static class LayerTools
    {
        /// <summary>
        /// Determines whether the specified layer is in a layer mask.
        /// </summary>
        /// <returns><c>true</c> if the specified layer is in a mask; otherwise, <c>false</c>.</returns>
        /// <param name="layer">Layer.</param>
        /// <param name="layerMask">Layer mask.</param>
        public static bool IsLayerInMask(this int layer, LayerMask layerMask)
        {
            // Layer 3 tests bit 8. C# masks the shift count to 5 bits, so layer 32 would test bit
            // 0.
            return (layerMask.value & (1 << layer)) != 0;
        }
    }
}
