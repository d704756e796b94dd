/*
 * Lowers the adrenaline cost of player units' special actions after certain attacks, and shows a
 * feedback on each unit that gets the bonus. If enemies or bosses are killed and someone in the
 * party has the takeout ability, the takeout bonus applies. Otherwise, for a sync attack,
 * attackers with determination trigger the determination bonus. At most one of the two runs per
 * attack. Altruism widens the receivers to every selectable player unit, and all receivers are
 * handled in parallel.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "DeterminationAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/DeterminationAttackPostProcessor")]
    internal class DeterminationAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private string _takeoutFeedback = "Takeout";
        [SerializeField] private string _feedback = "Determination";
        [SerializeField] private int _costReduction = 1;
        [Header("Takeout")]
        [SerializeField] private Ability _takeout;
        [Header("Determination")]
        [SerializeField] private Ability _determination;
        [SerializeField] private Ability _altruism;
        [SerializeField] private UnitsTrackedData _unitsData;
        [SerializeField] private CharacterSheet _alice;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private bool _legagyDetermination;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            // Takeout comes first: returning here skips the determination check even when the
            // attack is also a sync.
            if (attack.CountEnemiesOrBossKilledRecursive() > 0 && _playerParty.AnyHasAbility(_takeout))
            {
                postProcess = Takeout(attack);
                return true;
            }

            if (!attack.IsPartOfSync()) return false;

            // The pooled list is either handed to the routine, which disposes it, or freed below,
            // so it is released on both paths.
            var pUnitWithDetermination = PoolDetermined(attack, out var determinedAttackers);
            if (determinedAttackers.Count > 0)
            {
                postProcess = ApplyBonusDetermination(attack, pUnitWithDetermination);
                return true;
            }

            pUnitWithDetermination.Free();
            return false;
        }

        private IEnumerator Takeout(AttackContext attack)
        {
            using (PoolableList<CharacterInstance>.Pool(out var receiversTakeout))
            {

                if (_playerParty.AnyHasAbility(_altruism))
                {
                    _playerParty.FillSelectablePlayerUnits(receiversTakeout);
                }
                else
                {
                    _playerParty.TryFillUnitsWithAbility(_takeout, receiversTakeout);
                }
                // One reduction step per kill, counted across complementary attacks. For example,
                // 2 kills with _costReduction at 1 lower each cost by 2.
                var reduction = attack.CountEnemiesOrBossKilledRecursive() * _costReduction;
                yield return ApplyBonuses(receiversTakeout, reduction, _takeoutFeedback);


            }
        }

        private PoolableList<CharacterInstance> PoolDetermined(AttackContext attack, out List<CharacterInstance> determinedAttackers)
        {
            var pUnitWithDetermination = PoolableList<CharacterInstance>.Pool(out determinedAttackers);

            using (attack.PoolAttackersRecursive(out var attackers))
            {
                // When the _alice sheet is among the attackers, every party unit with
                // determination qualifies, not only the ones that attacked.
                if (attackers.TryGetUnitBySheet(_alice, out var alice))
                {
                    _playerParty.TryFillUnitsWithAbility(_determination, determinedAttackers);
                }
                else
                {
                    foreach (var attacker in attackers)
                    {
                        if (attacker.HasAbility(_determination)) determinedAttackers.AddNotNullNoDuplicate(attacker);
                    }
                }
            };
            return pUnitWithDetermination;
        }

        private IEnumerator ApplyBonusDetermination(AttackContext attack, PoolableList<CharacterInstance> pDeterminedAttackers)
        {


            using (pDeterminedAttackers)
            {
                using (PoolableList<CharacterInstance>.Pool(out var receiversDetermination))
                {
                    // Altruism is checked on the determined units here, whereas Takeout checks the
                    // whole party.
                    if (pDeterminedAttackers.List.AnyHasAbility(_altruism))
                    {
                        _playerParty.FillSelectablePlayerUnits(receiversDetermination);
                    }
                    else
                    {
                        receiversDetermination.AddRange(pDeterminedAttackers.List);
                    }
                    if (_legagyDetermination) //legacy determination
                    {
                        // Legacy mode scales with the number of complementary attacks: for
                        // example, 3 complementary attacks at 1 each give 3. The other branch
                        // always reduces by _costReduction once.
                        var reduction = attack.ComplementaryAttacks.Count * _costReduction;
                        yield return ApplyBonuses(receiversDetermination, reduction, _feedback);
                    }
                    else
                    {
                        var determinationUsed = attack.ComplementaryAttacks.Count;
                        yield return ApplyBonuses(receiversDetermination, _costReduction, _feedback);

                    }

                }
            }
        }

        private IEnumerator ApplyBonuses(List<CharacterInstance> bonusTargets, int reduction, string feedback)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var attacker in bonusTargets)
                {
                    // All bonuses start at once, and the wait below ends when every one has
                    // finished.
                    CoroutineHelper.StartAndAddRoutine(ApplyBonus(attacker, reduction, feedback), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private IEnumerator ApplyBonus(CharacterInstance attacker, int reduction, string feedback)
        {
            using (attacker.PoolSpecialActions(true, out var specialActions))
            {
                foreach (var specialAction in specialActions)
                {

                    int cost = specialAction.AdrenalineCost(attacker, _unitsData);
                    // Clamped at zero: for example, a cost of 2 with a reduction of 3 becomes 0,
                    // not -1.
                    cost = Mathf.Max(0, cost - reduction);
                    // The reduced cost is stored in the tracked unit data as an override for this
                    // unit and action.
                    _unitsData.OverrideSpecialActionCost(attacker, specialAction, cost, 1);
                }
                // The feedback shows the _determination ability for both takeout and
                // determination.
                yield return CharacterFeedback.FeedbackAbility(feedback, attacker, _determination);
            }
        }
    }
}
