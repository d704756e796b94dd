/*
 * Packs a character id and weapon id into one weapon-preview description item as
 * "character:weapon", parses it back, and uses it to show or hide a raw image. On a matching item
 * the module starts the shared WeaponTooltipPreview for that pair; reset hides the image and stops
 * the preview.
 */
using Rentetor.ValleLia.Weapons.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    public static class DescriptionExtensions
    {
        public static void AddWeaponPreview(this Description description, string characterId, string weaponId)
        {
            // Ids must not contain ':' because the reader accepts exactly two parts.
            description.AddItem(EItemType.WeaponPreview, $"{characterId}:{weaponId}");
        }

        public static bool TryGetWeaponPreview(this DescriptionItem item, out string characterId, out string weaponId)
        {
            characterId = null;
            weaponId = null;
            if (item.type != EItemType.WeaponPreview) return false;

            var split = item.content.Split(':');
            // Example: "hero:rifle" gives two parts and succeeds; "hero" or "a:b:c" fail and leave
            // both ids null.
            if (split.Length == 2)
            {
                characterId = split[0];
                weaponId = split[1];
                return true;
            }

            return false;
        }
    }

    internal class DescriptionWeaponPreviewModule : DescriptionModule
    {
        [SerializeField] private RawImage _raw;


        public override void Process(DescriptionItem descriptionItem)
        {
            // Items that are not a parseable weapon preview hide the image instead of showing
            // stale content.
            if (!descriptionItem.TryGetWeaponPreview(out var character, out var weapon))
            {
                _raw.SafeSetGameobjectActive(false);
                return;
            }

            WeaponTooltipPreview.Set(character, weapon);
            _raw.SafeSetGameobjectActive(true);
            _raw.SetNativeSize();
        }

        public override void ResetElement()
        {
            _raw.SafeSetGameobjectActive(false);
            WeaponTooltipPreview.TryKill();
        }
    }
}
