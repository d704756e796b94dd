/*
 * Shows a weapon's ammo as text in one of three forms: the infinite symbol when the modified
 * per-attack cost is zero, the current count alone when the modified maximum is zero or less,
 * otherwise current over maximum with current capped at the maximum.
 */
using Rentetor.ValleLia.Characteristics;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceAmmoView : WeaponInstanceUiElement
    {
        [SerializeField] private string _format = "{0}/{1}";
        [SerializeField] private string _formatNoMax = "{0}";

        [SerializeField] private string _infiniteAmmo = "∞";
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Characteristic _ammoPerAttack;
        [SerializeField] private Characteristic _maxAmmo;

        protected override void SetUp(WeaponInstance instance)
        {
            if (instance == null)
            {
                _text.text = null;
                return;
            }

            var currentAmmo = instance.CurrentAmmo;
            var maxAmmo = instance.GetValueWithModifiers(_maxAmmo);
            var ammoPerAttack = instance.GetValueWithModifiers(_ammoPerAttack);

            // Cost is checked first, so a zero cost shows infinite even with a positive maximum.
            if (ammoPerAttack == 0)
            {
                _text.text = _infiniteAmmo;
                return;
            }

            if (maxAmmo <= 0)
            {
                // The default _formatNoMax uses only {0}; the maximum is passed but not shown.
                _text.text = string.Format(_formatNoMax, currentAmmo, maxAmmo);
                return;
            }

            // Example: 9 current with maximum 6 shows "6/6".
            currentAmmo = Mathf.Min(currentAmmo, maxAmmo);
            var text = string.Format(_format, currentAmmo, maxAmmo);
            _text.text = text;
        }
    }
}
