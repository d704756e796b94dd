/*
 * Damage pipeline asset. ComputeDamage runs every configured damage computer over the context,
 * then turns the damage characteristic into a number through the context's modifiers and adjusts
 * it by distance. The result is stored as damage, or as a heal when it is negative. TakeDamage
 * applies that stored result, and PlayHit plays the feedback and the hit or death animation.
 * TakeDamageRoutine runs the three steps in that order, because TakeDamage branches on what
 * ComputeDamage stored. The CanRevive overloads combine the revive computer, revenge hit and
 * moondrop checks to choose how a death is shown.
 */
using System;
using System.Collections;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Heal;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(ApplyDamage), menuName = "ValleLia/TacticMap/Damage/" + nameof(ApplyDamage))]
    public class ApplyDamage : RentetorScriptableObject
    {
        [SerializeField] private Characteristic _damage;
        [SerializeField] private HealManager _healManager;
        [SerializeField] private DamageComputer[] _computers;
        [SerializeField] private DamageDistanceDecreaseComputer _damageDistanceDecreaseComputer;
        [SerializeField, Header("Can Revive")]
        private CanReviveComputer _canReviveComputer;
        [SerializeField] private RevengeHitPostProcessor _revengeHitPostProcessor;
        [SerializeField] private MoondropAttackPostProcessor _moondrop;
        [SerializeField] private CharacterSheet[] _sheetsPlayHitOnCanRevive;
        
        [Obsolete("Use AttackManager")]
        public IEnumerator TakeDamageRoutine(Target target, int damage, AttackContext context)
        {
            // The legacy signature pools a context that carries the given damage as an override.
            // Append frees that context back to the pool only after the whole routine has
            // finished.
            var damageContext = DamageContext.Pool(target, context);
            damageContext.SetOverrideDamage(damage, true);
            return TakeDamageRoutine(damageContext).Append(() => StaticPooler.Free(damageContext));
        }
        
        public IEnumerator TakeDamageRoutine(DamageContext context)
        {
            ComputeDamage(context);
            TakeDamage(context);
            yield return PlayHit(context, true);
        }

        public void ComputeDamage(DamageContext context)
        {
            ComputeContext(context);
            int damage = context.ComputeModifiedDamage(_damage);
            // Example: with a distance adjustment of x = 1, y = -3, z = 0, a modified damage of 6
            // at distance 3 becomes 6 - 9 = -3, which is stored as a heal of 3.
            damage = _damageDistanceDecreaseComputer.ComputeDamage(context, damage);
            if (damage < 0)
            {
                context.SetHeal(-damage);
                return;
            }

            context.SetDamage(damage);   
        }

        public void TakeDamage(DamageContext context)
        {
            if (context.DamageDone < 0)
            {
                context.ApplyHeal(_healManager);
                return;
            }

            context.ApplyDamage();
        }

        public IEnumerator PlayHit(DamageContext context, bool applyDamage)
        {
            // The pooled list collects the routines started next to the hit animation. The final
            // wait has to stay inside the using block, because the list goes back to the pool when
            // the block disposes it.
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                if (applyDamage)
                {
                    CoroutineHelper.StartAndAddRoutine(DamageFeedbackController.FeedbackHit(context), routines);
                }

                if (context.HitRoutine != null)
                {
                    CoroutineHelper.StartAndAddRoutine(context.HitRoutine, routines);
                }

                // Death plays only when damage was applied and the target was killed. Otherwise
                // the target plays its hit reaction with the applied damage.
                if (applyDamage && context.IsTargetKilled)
                {
                    yield return PlayDeath(context);
                }
                else
                {
                    yield return context.CurrentTarget.PlayHit(context.AttackContext, context.TargetHitDirection, context.AppliedDamage);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// True when any of three sources allows a comeback: the revive computer, a revenge hit
        /// from the target on the attacker, or a moondrop counter-attack.
        /// </summary>
        public bool CanRevive(AttackContext context, Target target, CharacterInstance unit) => _canReviveComputer.CanRevive(unit) || _revengeHitPostProcessor.CanPerformHit(target, context.Attacker) || _moondrop.CanCounterAttack(context, unit);

        public ECanRevive CanRevive(CharacterInstance unit)
        {
            // This uses the after-death check, so the unit's current alive state is not looked at
            // here.
            if (!_canReviveComputer.CanReviveAfterDeath(unit))
            {
                return ECanRevive.CannotRevive;
            }

            return _sheetsPlayHitOnCanRevive.Contains(unit.Sheet) ? ECanRevive.PlayHit : ECanRevive.PlayDeath;
        }

        private void ComputeContext(DamageContext context)
        {
            foreach (var computer in _computers)
            {
                computer.Apply(context);
            }
        }

        private ECanRevive CanRevive(DamageContext context)
        {
            // A vehicle whose occupant can revive shows a plain death, and this branch is checked
            // before the character-target branch.
            if (context.CurrentTarget.TryGetVehicleTarget(out var vehicle) && vehicle.Occupant.IsNotNull() && _canReviveComputer.CanReviveAfterDeath(vehicle.Occupant))
            {
                return ECanRevive.PlayDeath;
            }

            if(context.CurrentTarget.TryGetCharacterTarget(out var unit) && CanRevive(context.AttackContext, context.CurrentTarget, unit))
            {
                return _sheetsPlayHitOnCanRevive.Contains(unit.Sheet) ? ECanRevive.PlayHit : ECanRevive.PlayDeath;
            }
            
            return ECanRevive.CannotRevive;
        }

        private IEnumerator PlayDeath(DamageContext context)
        {
            // The death routine starts at once. When a revenge hit follows, this method returns
            // without waiting for the death, so the revenge feedback runs alongside it.
            var death = CoroutineHelper.StartCoroutine(context.CurrentTarget.PlayDeath(context.AttackContext, context.TargetHitDirection, CanRevive(context)));
            if (_revengeHitPostProcessor.CanPerformHit(context.CurrentTarget, context.Attacker))
            {
                CoroutineHelper.StartCoroutine(CharacterFeedback.FeedbackAbility("Revenge Hit", context.CurrentTarget.GetCharacterTarget(), _revengeHitPostProcessor.RevengeHit));
                yield break;
            }
            yield return death;
        }
    }
}
