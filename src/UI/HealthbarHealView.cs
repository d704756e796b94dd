/*
 * Previews healing on a health bar. It asks the heal manager how much a unit would receive and
 * publishes both that amount and whether healing applies. When it does, it draws the segment from
 * current HP to HP plus the heal, scaled from 0 to maximum health.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HealthbarHealView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private RectTransform _ratioBar;
        [SerializeField] private Characteristic _health;
        [SerializeField] private HealManager _heal;
        [SerializeField] private BoolTarget _isHealing;
        [SerializeField] private IntTarget _healing;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            bool isHealing = TryGetHeal(instance, out int heal);
            // The amount is published even when there is no heal; for a null unit it is 0.
            _healing.SafeSetValue(heal);
            _isHealing.SafeSetValue(isHealing);
            if (isHealing == false)
            {
                return;
            }

            int max = instance.GetCharacterValueIgnoreVehicle(_health);
            // Example: with HP 5, heal 4 and max 12, the range 5 to 9 is passed on a 0 to 12
            // scale.
            DamagePreviewView.DrawBar(_ratioBar, 0, max, instance.HP, instance.HP + heal);
        }

        private bool TryGetHeal(CharacterInstance instance, out int healAmount)
        {
            if (instance == null)
            {
                healAmount = 0;
                return false;
            }

            return _heal.TryGetHeal(instance, out healAmount);
        }
        #endregion
    }
    // ************************************
}
