/*
 * Distance-based damage adjustment that ApplyDamage calls through ComputeDamage. When the
 * adjustment is not bypassed and the context has the ability, the result is x times the base
 * damage plus distance times y plus z, truncated to an int. Otherwise the base damage is returned
 * unchanged.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(DamageDistanceDecreaseComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(DamageDistanceDecreaseComputer))]
    public class DamageDistanceDecreaseComputer : DamageComputer
    {
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private Vector3 _damageDistanceComputation = Vector3.right;
        [SerializeField]
        private bool _bypassDamageDistanceDecrease;

        protected override void Compute(DamageContext context)
        {
        }

        [Obsolete("Compute with Modifier instead of using direct damage modification")]
        internal int ComputeDamage(DamageContext context, int baseDamage)
        {
            CharacterInstance attacker = context.Attacker;
            Target target = context.CurrentTarget;
            
            if (!_bypassDamageDistanceDecrease && context.HasAbility(_ability))
            {
                int distance = attacker.CurrentNode.Distance(target.GetNode());
                // Example: x = 1, y = -2, z = 1, base damage 10 and node distance 3 give 10 - 6 +
                // 1 = 5. The default vector (1, 0, 0) leaves the damage unchanged.
                return (int)(_damageDistanceComputation.x * baseDamage + distance * _damageDistanceComputation.y + _damageDistanceComputation.z);
            }
            return baseDamage;
        }
    }
}
