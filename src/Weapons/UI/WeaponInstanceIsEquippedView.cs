/*
 * Sets a bool target to whether the weapon is equipped by its owner, as IsEquippedByOwner reports.
 */
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceIsEquippedView : WeaponInstanceUiElement
    {
        [SerializeField] private BoolTarget _target;

        protected override void SetUp(WeaponInstance instance)
        {
            _target.SafeSetValue(instance.IsEquippedByOwner());
        }
    }
}
