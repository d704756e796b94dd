/*
 * Supplies pooled weapon preview description modules from a creatable asset and claims only
 * description items that parse as a weapon preview.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI.Popups;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    [System.Serializable]
    internal class WeaponPreviewPooler : BehaviourPooler<DescriptionWeaponPreviewModule>
    {
        public WeaponPreviewPooler(int initialCount) : base(initialCount)
        {
        }
    }

    [CreateAssetMenu(fileName = "DescriptionWeaponPreviewPooler",
        menuName = "ValleLia/TacticMap/UI/DescriptionWeaponPreviewPooler")]
    internal class DescriptionWeaponPreviewPooler : DescriptionModulePooler<DescriptionWeaponPreviewModule, WeaponPreviewPooler>
    {
        protected override bool Process(DescriptionItem descriptionItem)
        {
            // Only the parse result matters; the ids are thrown away and parsed again by the
            // module.
            return descriptionItem.TryGetWeaponPreview(out _, out _);
        }
    }
}
