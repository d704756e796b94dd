/*
 * Works out the adrenaline gained from an attack and applies it, then may take adrenaline back
 * from characters who were hit. The take-back step removes adrenaline that only boosted a
 * character's damage reduction. It runs only when the adrenaline configuration enables both damage
 * reduction and decreasing on damage reduction. All work happens inside PostProcess, so no
 * coroutine is returned.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AdrenalineAttackPostProcessor",
        menuName = "ValleLia/TacticMap/AttackPostProcess/AdrenalineAttackPostProcessor")]
    public class AdrenalineAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private AdrenalineFactory _factory;
        [SerializeField] private ApplyAdrenaline _apply;
        [SerializeField] private AdrenalineConfiguration _adrenalineConfiguration;
        
        [SerializeField] private DamageReductionComputer _damageReductionComputer;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            var configuration = _factory.Compute(attack);
            _apply.AddAdrenaline(configuration);
            // Runs after the gain is applied, so each unit's Adrenaline read in the loop already
            // includes this attack's gain.
            TryDecreaseAdrenaline(attack);

            // A null enumerator with false signals that nothing is left to run later.
            postProcess = null;
            return false;
        }

        private void TryDecreaseAdrenaline(AttackContext attack)
        {
            if (!_adrenalineConfiguration.DamageReduction || !_adrenalineConfiguration.DecreaseOnDamageReduction)
            {
                return;
            }

            using var _ = PoolableList<Target>.Pool();
            // Only actual targets are checked; the loop then skips any target that is not a
            // character or that took no positive damage.
            attack.TargetsContext.FillTargets(_.List, TargetsContext.ETargetFilter.ActualOnly);
            foreach (var target in _.List)
            {
                if (target.TargetType != ETargetType.Character) continue;
                if (target.TotalDamage <= 0) continue;
                var unit = target.GetCharacterTarget();
                if (unit.Adrenaline <= 0) continue; // Prevents massive calculations for potential 0 result
                var expectedDamageReduction = _damageReductionComputer.GetDamageReductionWithoutAdrenaline(attack, target);
                var factoredDamageReduction = _damageReductionComputer.GetDamageReduction(attack, target);
                var damage = target.TotalDamage;
                // The decrease applies only when adrenaline changed the reduction and the
                // reduction without adrenaline was below the damage. Example: damage 10, reduction
                // without adrenaline 4, so decrease = 6; clamped to a unit holding 3 adrenaline,
                // it becomes -3.
                if (factoredDamageReduction != expectedDamageReduction 
                    && expectedDamageReduction < damage)
                {
                    var decrease = damage - expectedDamageReduction;
                    decrease = -Mathf.Clamp(decrease, 0, unit.Adrenaline);
                    _apply.AddAdrenaline(unit, decrease);
                }
            }
        }
    }
}
