using UnityEngine;

public static class LayerMaskExtensions
{
    /// True when the layer is part of the mask.
    public static bool ContainsLayer(this LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) != 0;
    }
}
