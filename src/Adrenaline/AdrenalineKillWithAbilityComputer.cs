/*
 * Gives the attacker adrenaline for each killed target when the attack uses any ability in the
 * configured list. Paths earn nothing here.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineKillWithAbilityComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineKillWithAbilityComputer")]
    public class AdrenalineKillWithAbilityComputer : AdrenalineComputer
    {
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private List<Ability> _abilities;
        [ShowIf(nameof(ShowCreateBonus), Animate = false)]
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private IntValue _bonusPerKill;
        private bool ShowCreateBonus => _bonusPerKill == null;
        
        public int TotalBonusFactor => _bonusPerKill.GetValue;


        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            // Returns early when no listed ability was used or when the factor is zero or
            // negative. In those cases no entry is written, so a negative factor can never drain
            // adrenaline.
            if (!attack.HasAnyAbility(_abilities) || TotalBonusFactor <= 0)
            {
                return;
            }


            var count = attack.TargetsContext.GetTargetsCount(Rentetor.ValleLia.TacticMap.Attack.TargetsContext.ETargetFilter.KilledCharactersOnly);
            // For example, 3 kills at a factor of 2 add 6 to the attacker.
            context.Add(attack.Attacker, count * TotalBonusFactor);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
