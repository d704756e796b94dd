// Stand-in for UnityEngine.Renderer: the base of the components that draw. It holds its enabled state, its sorting
// (layer and order) and its material, and draws nothing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Material m_Material;

        /// <summary>Whether m_Material is this renderer's own copy (made by the material getter).</summary>
        [NonSerialized] private bool _ownsMaterial;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(m_SortingLayerID);
            set => m_SortingLayerID = SortingLayer.NameToID(value);
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        /// <summary>The material as assigned, possibly shared with other renderers.</summary>
        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>
        /// This renderer's own material: the first read copies the shared material, so that changes to it touch no
        /// other renderer.
        /// </summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && m_Material is not null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    _ownsMaterial = true;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// The world box around what the renderer shows: its local box through the transform, or a point at its position
        /// when it shows nothing.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (!(LocalBounds is Bounds local))
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                world.Encapsulate(transform.TransformPoint(new Vector3(local.max.x, local.min.y, local.min.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(local.min.x, local.max.y, local.min.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(local.max.x, local.max.y, local.max.z)));
                return world;
            }
        }

        /// <summary>The box, in local space, around what the renderer shows; null when it shows nothing.</summary>
        internal virtual Bounds? LocalBounds => null;
    }
}
