// Stand-in for UnityEngine.UI.Mask: clips its children to its graphic; it holds whether the graphic itself shows.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set => m_ShowMaskGraphic = value;
        }
    }
}
