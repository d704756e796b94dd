/*
 * Publishes a unit's current HP and its maximum, the health characteristic read without the
 * vehicle, to two int targets. Both targets get 0 when there is no unit.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HealthValueView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private Characteristic _health;
        [SerializeField] private IntTarget _hp;
        [SerializeField] private IntTarget _hpMax;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance == null)
            {
                _hp.SafeSetValue(0);
                _hpMax.SafeSetValue(0);
                return;
            }

            _hp.SafeSetValue(instance.HP);
            _hpMax.SafeSetValue(instance.GetCharacterValueIgnoreVehicle(_health));
        }
        #endregion
    }
    // ************************************
}
