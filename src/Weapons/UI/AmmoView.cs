/*
 * Shows a weapon's ammo as text, current over modified maximum via _format, or the _infiniteAmmo
 * label when the modified maximum or per-attack cost is zero; a missing weapon or owner empties
 * the text.
 */
using Rentetor.ValleLia.Characteristics;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class AmmoView : WeaponInstanceUiElement
    {
        [SerializeField] private string _format = "{0}/{1}";

        [SerializeField] private string _infiniteAmmo = "Inf.";
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Characteristic _ammoPerAttack;
        [SerializeField] private Characteristic _maxAmmo;

        protected override void SetUp(WeaponInstance instance)
        {
            // An instance without an owner is treated like no weapon and shows empty text.
            if (instance == null || instance.Owner == null)
            {
                _text.text = null;
                return;
            }

            var maxAmmo = instance.GetValueWithModifiers(_maxAmmo);
            var ammoPerAttack = instance.GetValueWithModifiers(_ammoPerAttack);

            // Either value at zero switches to the label, e.g. maximum 6 with cost 0 shows
            // _infiniteAmmo instead of a count.
            if (maxAmmo == 0 || ammoPerAttack == 0)
            {
                _text.text = _infiniteAmmo;
                return;
            }

            var text = string.Format(_format, instance.CurrentAmmo, maxAmmo);
            _text.text = text;
        }
    }
}
