// Stand-in for UnityEngine.LayerMask: layer names map to bits; the host names the layers (LayerMask.NameToLayer order).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static int NameToLayer(string layerName)
        {
            var index = Names.IndexOf(layerName);
            // Unlike Unity, which returns -1 for a layer that is not defined, an unknown non-empty
            // name is given the next index while fewer than 32 layers exist.
            if (index < 0 && !string.IsNullOrEmpty(layerName) && Names.Count < 32)
            {
                Names.Add(layerName);
                index = Names.Count - 1;
            }
            return index;
        }

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                var layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }
}
