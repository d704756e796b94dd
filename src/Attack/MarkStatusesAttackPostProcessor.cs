/*
 * Rewards attackers for hitting targets that carried guard, dash, nemesis or mind-control marks
 * before the attack, then strips the consumed marks. FillHitMarkedTargets sorts every target hit,
 * including hits from nested attacks, into one pooled list per mark, judging marks by the state
 * recorded on the base attack context. PostProcess only schedules the Run coroutine when at least
 * one list is non-empty, and Run then takes ownership of the four lists and disposes them when it
 * ends. Run grants guard and dash bonuses to every attacking character in parallel, then plays the
 * nemesis and killer-bot rewards in order, and removes marks last.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "MarkStatusesAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/MarkStatusesAttackPostProcessor")]
    internal class MarkStatusesAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _dodgeBonus = 1;
        [Header("Guard")]
        [SerializeField]
        private Status _guardMark;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;
        [Header("Dash")]
        [SerializeField]
        private Status _dashMark;
        [SerializeField]
        private int _bonusMovement = 3;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;
        [Header("Nemesis")]
        [SerializeField]
        private Status _nemesisMark;
        [Header("Fallback")]
        [SerializeField]
        private Ability _fallback;
        [SerializeField]
        private Status _protection;
        [SerializeField]
        private string _fallbackFeedback = "Protection";
        [Header("Last Grudge")]
        [SerializeField]
        private Ability _lastGrudge;
        [SerializeField]
        private ApplyBonusAction _applyBonusAction;
        [Header("Killer Bots")]
        [SerializeField]
        private Status _mindControl;
        [SerializeField]
        private Ability _mindControlAbility;
        [SerializeField]
        private Ability _killerBots;


        /// <summary>
        /// Gives the caller the deduplicated targets that were hit while holding a dash or guard
        /// mark; nemesis and mind-control targets are gathered but not returned. The caller owns
        /// the returned pooled list and must dispose it, since markedHitTargets belongs to it; the
        /// four working lists are released when this method returns.
        /// </summary>
        public PoolableList<Target> PoolMarkTargets(AttackContext attack, out List<Target> markedHitTargets)
        {
            var poolableList = PoolableList<Target>.Pool(out markedHitTargets);
            using var dashHit = PoolableList<Target>.Pool(out _);
            using var guardHit = PoolableList<Target>.Pool(out _);
            using var nemesisHit = PoolableList<Target>.Pool(out _);
            using var mindControlHit = PoolableList<Target>.Pool(out _);
            FillHitMarkedTargets(attack, dashHit.List, guardHit.List, nemesisHit.List, mindControlHit.List);
            markedHitTargets.AddRangeNotNullNoDuplicate(dashHit.List);
            markedHitTargets.AddRangeNotNullNoDuplicate(guardHit.List);
            return poolableList;
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // These lists are not disposed here, because Run disposes them on the success path;
            // only the other branch frees them directly.
            var dashHit = PoolableList<Target>.Pool();
            var guardHit = PoolableList<Target>.Pool();
            var nemesisHit = PoolableList<Target>.Pool();
            var mindControlHit = PoolableList<Target>.Pool();
            FillHitMarkedTargets(attack, dashHit.List, guardHit.List, nemesisHit.List, mindControlHit.List);
            if (dashHit.List.Count > 0 || guardHit.List.Count > 0 || nemesisHit.List.Count > 0 || mindControlHit.List.Count > 0)
            {
                postProcess = Run(attack, dashHit, guardHit, nemesisHit, mindControlHit);
                return true;
            }
            else
            {
                dashHit.Free();
                guardHit.Free();
                nemesisHit.Free();
                mindControlHit.Free();
                postProcess = null;
                return false;
            }
        }

        private void FillHitMarkedTargets(AttackContext attack, List<Target> dashHit, List<Target> guardHit, List<Target> nemesisHit, List<Target> mindControlHit)
        {
            using var _ = attack.PoolTargetsHitRecursive(out var originalTargetsHit);
            var original = attack.GetBase();
            foreach (var target in originalTargetsHit)
            {
                // Marks are checked on the base context's pre-attack snapshot, so a mark removed
                // or added by the attack itself does not change the outcome.
                if (original.HadStatusBeforeAttack(target, _dashMark))
                {
                    dashHit.AddNotNullNoDuplicate(target);
                }
                if (original.HadStatusBeforeAttack(target, _guardMark))
                {
                    guardHit.AddNotNullNoDuplicate(target);
                }
                // For an attack that is part of a sync, every hit target counts for nemesis
                // whether or not it carried the mark, so any sync attack that hits something
                // triggers the nemesis rewards.
                if (attack.IsPartOfSync() || original.HadStatusBeforeAttack(target, _nemesisMark))
                {
                    nemesisHit.AddNotNullNoDuplicate(target);
                }
                // Likewise, a sync attack with the mind-control ability counts every hit target,
                // while other attacks need the target to have had the mind-control status.
                if ((attack.IsPartOfSync() && attack.HasAbility(_mindControlAbility)) || original.HadStatusBeforeAttack(target, _mindControl))
                {
                    mindControlHit.AddNotNullNoDuplicate(target);
                }
            }
        }

        private IEnumerator Run(AttackContext attack, PoolableList<Target> dashHit, PoolableList<Target> guardHit, PoolableList<Target> nemesisHit, PoolableList<Target> mindControlHit)
        {
            // Attacking characters are gathered recursively, so attackers in nested attacks also
            // receive the guard and dash bonuses.
            using var attackers = attack.PoolAttackersRecursive(out var charactersAttacking);
            using var _ = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            // These using declarations take ownership of the lists handed over by PostProcess, so
            // they are disposed when the coroutine finishes or is stopped early.
            using var cachedDashHit = dashHit;
            using var cachedGuardHit = guardHit;
            using var cachedNemesisHit = nemesisHit;
            using var cachedMindControlHit = mindControlHit;

            // Each attacking character gains the dodge bonus times the number of guard-marked
            // targets hit: with the default bonus of 1 and two guarded targets, each attacker gets
            // 2.
            if (guardHit.List.Count > 0)
            {
                foreach (var characterAttacking in charactersAttacking)
                {
                    var coroutine = CoroutineHelper.StartAndAddRoutine(_applyAdrenaline.AddSurgeFeedback(characterAttacking, _dodgeBonus * guardHit.List.Count, _guardMark), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
                // The routine list is cleared so that the dash step waits only on its own
                // coroutines.
                routines.Clear();
            }
            if (dashHit.List.Count > 0)
            {
                foreach (var characterAttacking in charactersAttacking)
                {
                    // The dash bonus is a flat amount per attacker and does not grow with the
                    // number of dash-marked targets hit.
                    var coroutine = CoroutineHelper.StartAndAddRoutine(_applyBonusMovement.AddBonusMovementFeedback(characterAttacking, _bonusMovement, _dashMark), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
            if (nemesisHit.List.Count > 0)
            {
                yield return Nemesis(attack);
            }
            if (mindControlHit.List.Count > 0)
            {
                // Killer bots pay out only when this attack, including nested attacks, killed at
                // least one enemy or boss; each attack with the ability then gives its attacker
                // one bonus action, played one after another.
                using var killed = attack.PoolEnemiesOrBossKilledRecursive(out var enemiesKilled);
                using var killerBots = attack.PoolAttacksWithAbility(_killerBots, out var killerBotAttackers);
                if (enemiesKilled.Count > 0)
                {
                    foreach (var killerBot in killerBotAttackers)
                    {
                        yield return _applyBonusAction.AddBonusAction(killerBot.Attacker, 1, _killerBots);
                    }
                }
            }

            // Marks are removed only after every reward has played. Mind-control status is not
            // removed here.
            foreach (var target in dashHit.List)
            {
                target.RemoveStatus(_dashMark);
            }
            foreach (var target in guardHit.List)
            {
                target.RemoveStatus(_guardMark);
            }
            foreach (var target in nemesisHit.List)
            {
                target.RemoveStatus(_nemesisMark);
            }
        }

        /// <summary>
        /// Gives one bonus action to the attacker of each attack with the last-grudge ability, then
        /// gives the protection status, with a value of 0, to the attacker of each attack with the
        /// fallback ability, showing the fallback text after each.
        /// </summary>
        private IEnumerator Nemesis(AttackContext attack)
        {
            using var lastGrudges = attack.PoolAttacksWithAbility(_lastGrudge, out var attackers);
            foreach (var attack2 in attackers)
            {
                yield return _applyBonusAction.AddBonusAction(attack2.Attacker, 1, _lastGrudge);
            }
            using var fallbacks = attack.PoolAttacksWithAbility(_fallback, out var fbAttackers);
            foreach (var attack2 in fbAttackers)
            {
                attack2.Attacker.AddStatus(_protection, 0);
                yield return CharacterFeedback.FeedbackAbility(_fallbackFeedback, attack2.Attacker, _fallback);
            }
        }
    }
}
