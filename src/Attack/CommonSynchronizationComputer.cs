/*
 * Decides which party members join an attack with a free synchronized attack, either through
 * synchronization abilities or through a perpetual-action status. There are two entry paths: one
 * walks the party for a single attack context, and the TryGetSync override walks a computation's
 * candidate list. Before the candidate walk, TrySort may run a trial for each of two orders of
 * exactly two listed players and keep the results of the better order. A unit's eligibility
 * depends on blocking statuses and on whether a valid weapon can be equipped. That weapon check
 * has a side effect: it may change the unit's equipped weapon. Perpetual-action attacks are built
 * while the statuses the current attacks are expected to add are applied temporarily and then
 * removed again.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "CommonSynchronizationComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/CommonSynchronizationComputer")]
    internal class CommonSynchronizationComputer : SynchronizationBaseComputer
    {
        [SerializeField] private CharacterParty _playerParty = default;
        /// <summary>
        /// Characters whose sheets are listed here are the only ones TrySort considers, and they
        /// are always allowed to miss.
        /// </summary>
        [SerializeField] private CharacterList _playersList = default;
        [SerializeField] private EquipWeapon _equipWeapon = default;
        [SerializeField] private List<Ability> _synchronizations = default;
        [SerializeField] private List<WeaponSystem> _validSystems = default;
        /// <summary>
        /// A unit with any of these statuses is never considered for a synchronization on either
        /// entry path.
        /// </summary>
        [SerializeField] private List<Status> _preventSynchronizationStatuses = default;

        [Header("Perpetual Action")]
        [SerializeField] Ability _perpetualAction = default;
        [SerializeField] ApplyStatusAttackPostProcessor _attackStatus = default;
        [SerializeField] RangeComputer _range = default;
        [SerializeField] AoeComputer _aoeComputer = default;
        [SerializeField] UnitsTrackedData _unitsData = default;

        /// <summary>
        /// Units with this status first try to equip a weapon from the expertise system list before
        /// falling back to the normal list.
        /// </summary>
        [SerializeField] Status _expertise = default;
        [SerializeField] List<WeaponSystem> _expertiseValidSystems = default;

        /// <summary>
        /// Units that are not in the players list may still be allowed to miss if they have any of
        /// these abilities.
        /// </summary>
        [SerializeField] List<Ability> _allowMissForAssists = default;
        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync)
        {
            if (!_playerParty.IsInParty(context.Attack.Attacker)) 
            {
                sync = default;
                return false;
            }

            // The first party member that yields an attack wins, so party order sets priority.
            foreach (CharacterInstance playerUnit in _playerParty.Instances)
            {
                if (TryGetAttack(context, playerUnit, out AttackContext attack))
                {
                    sync = GetSynchronizedAttack(attack);
                    return true;
                }
            }

            sync = default;
            return false;
        }

        public override bool TryGetSync(SynchronizationPostProcessor.ComputationContext computation, out SSyncAction sync)
        {
            // This runs before the loop so that, when two listed players qualify, the syncs of the
            // chosen order are already added to the computation.
            TrySort(computation);

            foreach (CharacterInstance player in computation.candidates)
            {
                // TryEquipValidWeapon may change the player's equipped weapon before the attack
                // search starts.
                if (!player.HasAnyStatus(_preventSynchronizationStatuses) && TryEquipValidWeapon(player))
                {
                    // These three scopes wrap the search for each player; they are disposed before
                    // the next candidate, whether or not an attack was found.
                    using (computation.factory.LockClearGraphScope())
                    using (UnitAbilityCache.ComputeCacheScope(player))
                    using (_aoeComputer.ComputeCache(player, computation.Graph))
                    {
                        // AllowMiss is set per player, so a later candidate never inherits the
                        // previous candidate's setting.
                        computation.AllowMiss = AllowMiss(player);
                        if (TryGetAttack(computation, player, out AttackContext attack))
                        {
                            // The attack is wrapped directly here instead of going through
                            // GetSynchronizedAttack as the context path does.
                            sync = new SSyncAction(this, attack);
                            return true;
                        }
                    }
                }
            }

            sync = default;
            return false;
        }

        private bool TryGetAttack(SynchronizationPostProcessor.ComputationContext computation, CharacterInstance playerUnit, out AttackContext attack)
        {
            // A regular synchronization is preferred; the perpetual action is only tried when no
            // regular one is found.
            if (TryGetSync(computation, playerUnit, out attack)) return true;
            if (TryGetPerpetualAction(computation, playerUnit, out attack)) return true;
            return false;
        }

        /// <summary>
        /// These are reusable trial contexts held by this asset, one for each candidate order.
        /// Score overwrites their state on every call.
        /// </summary>
        SynchronizationPostProcessor.ComputationContext BaseOrder = new SynchronizationPostProcessor.ComputationContext();
        SynchronizationPostProcessor.ComputationContext ReverseOrder = new SynchronizationPostProcessor.ComputationContext();
        /// <summary>
        /// Returns a pool handle that the caller disposes. The filtered list matches the candidates
        /// that TrySort is allowed to reorder.
        /// </summary>
        private PoolableList<CharacterInstance> PoolPlayers(SynchronizationPostProcessor.ComputationContext computation, out List<CharacterInstance> players)
        {
            PoolableList<CharacterInstance> pool = PoolableList<CharacterInstance>.Pool(out players);
            foreach (CharacterInstance candidate in computation.candidates)
            {
                if (_playersList.Contains(candidate.Sheet) && !candidate.HasAnyStatus(_preventSynchronizationStatuses)
                    && TryEquipValidWeapon(candidate))
                {
                    players.Add(candidate);
                }
            }
            return pool;
        }
        private void TrySort(SynchronizationPostProcessor.ComputationContext computation)
        {
            // The flag is set before the count check, so a computation with any number of
            // qualifying players other than two is not re-examined on later calls.
            if (computation.sortedCandidates) return;
            computation.sortedCandidates = true;

            using (PoolPlayers(computation, out List<CharacterInstance> psyncCandidates))
            using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> reverseSyncCandidates))
            {
                // Reordering only applies to exactly two players; with one or three or more, the
                // candidate order is left as is.
                if (psyncCandidates.Count != 2) return;

                // Reverse order
                reverseSyncCandidates.Add(psyncCandidates[1]);
                reverseSyncCandidates.Add(psyncCandidates[0]);
                // Score both orders
                int score = Score(computation, BaseOrder, psyncCandidates, out int simpleAtksCount);
                int reverseScore = Score(computation, ReverseOrder, reverseSyncCandidates, out int reverseAtksCount);

                SynchronizationPostProcessor.ComputationContext bestCompute = BaseOrder;
                SynchronizationPostProcessor.ComputationContext worseCompute = ReverseOrder;
                // Keep the order with the best score, then the most synchronizations
                if (reverseScore > score || (reverseScore == score && reverseAtksCount > simpleAtksCount))
                {
                    bestCompute = ReverseOrder;
                    worseCompute = BaseOrder;
                }

                foreach (SSyncAction sync in bestCompute.syncs)
                {
                    // The winning order's syncs become real synchronized actions on the live
                    // computation.
                    computation.AddSynchronizedAction(sync);
                }

                foreach (SSyncAction sync in worseCompute.syncs)
                {
                    // The losing order's attacks are disposed, so they must not be referenced
                    // after this point.
                    sync.Attack.Dispose();
                }
            }
        }

        /// <returns>enemies or boss hit</returns>
        private int Score(SynchronizationPostProcessor.ComputationContext original, SynchronizationPostProcessor.ComputationContext computation, List<CharacterInstance> sortedCandidates, out int syncsCount)
        {
            // Pool attack that should not be disposed of 
            using (original.Attack.ComplementaryAttacks.Pool(out List<AttackContext> complementaryAttackSaved))
            {
                computation.original = original.original;
                computation.factory = original.factory;
                // The trial context takes the original's root and factory but uses its own
                // candidate order and sync list, so trying one order does not touch the live
                // computation's syncs.
                computation.candidates.Synchronize(sortedCandidates);
                computation.syncs.Clear();                
                // Misses are not allowed during scoring, whatever AllowMiss would return for the
                // player.
                computation.AllowMiss = false;
                int totalScore = 0;
                syncsCount = 0;
                // Compute
                foreach (CharacterInstance player in sortedCandidates)
                {
                    using (computation.factory.LockClearGraphScope())
                    using (UnitAbilityCache.ComputeCacheScope(player))
                    using (_aoeComputer.ComputeCache(player, computation.Graph))
                    { 
                        if (TryGetAttack(computation, player, out AttackContext attack))
                        {
                            SSyncAction syncAction = new SSyncAction(this, attack);
                            // Each found sync is added to the trial context as soon as it is
                            // found, before the next player in the order is tried.
                            computation.AddSynchronizedAction(syncAction);
                            totalScore += syncAction.Attack.CountEnemiesOrBossHit();
                            syncsCount++;
                        }
                    }
                }
                // The returned score is the recursive enemies-or-boss count read from the root
                // after every player in this order has been tried.
                totalScore = original.original.CountEnemiesOrBossHitRecursive();
                // Remove all attacks created during compute
                for (int i = original.Attack.ComplementaryAttacks.Count - 1; i >= 0; i--)
                {
                    AttackContext complementaryAttack = original.Attack.ComplementaryAttacks[i];
                    if(!complementaryAttackSaved.Contains(complementaryAttack))
                    {
                        original.Attack.ComplementaryAttacks.Remove(complementaryAttack);
                    }
                }

                return totalScore;
            }
        }

        private bool AllowMiss(CharacterInstance unit)
        {
            // True for any listed player regardless of abilities; other units need at least one of
            // the assist abilities.
            return _playersList.Contains(unit.Sheet) || unit.HasAnyAbility(_allowMissForAssists);
        }

        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext baseAttack = context.Attack;
            attack = null;
            // Previous and current attackers, blocked units, and units that cannot equip a valid
            // weapon are rejected before any attack is built.
            if (baseAttack.IsAttackerOrPreviousAttacker(playerUnit) || context.IsAlreadyAttacker(playerUnit) || playerUnit.HasAnyStatus(_preventSynchronizationStatuses) 
                || !TryEquipValidWeapon(playerUnit)) return false;

            // Try get a synchronization
            if (TryGetSync(context, playerUnit, out attack)) return true;

            // Try get a perpetual action synchronization
            if (TryGetPerpetualAction(context, playerUnit, out attack)) return true;

            return false;
        }

        private bool TryEquipValidWeapon(CharacterInstance playerUnit)
        {
            
            // The expertise path also requires the equipped weapon to be able to fire; if any of
            // its checks fail, the normal system list is tried next.
            if (playerUnit.HasStatus(_expertise) && _equipWeapon.TryEquip(playerUnit, _expertiseValidSystems)
                && playerUnit.EquippedWeaponMatchesSystem(_expertiseValidSystems) && playerUnit.EquippedWeapon.CanFire()) return true;
            // The fallback requires only a successful equip and a matching system.
            return _equipWeapon.TryEquip(playerUnit, _validSystems) && playerUnit.EquippedWeaponMatchesSystem(_validSystems);
        }

        private bool TryGetSync(ISynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            attack = null;
            // Without any synchronization ability there is nothing to compute, and no pooled lists
            // are taken.
            if (!playerUnit.HasAnyAbility(_synchronizations)) return false;

            using (PoolableList<Target>.Pool(out List<Target> target))
            using (PoolableList<Node>.Pool(out List<Node> targetNodes))
            using (context.PoolAttacks(out List<AttackContext> contextAttacks))
            {
                // Targets and nodes accumulate over every attack in the context, so the best
                // attack may aim at an enemy hit by any of them.
                foreach (AttackContext currentAttack in contextAttacks)
                {
                    SynchronizationHelper.FillTargetEnemyHit(target, currentAttack, _playerParty);
                    SynchronizationHelper.FillTargetNodes(targetNodes, target, currentAttack.Graph);
                }

                //Get the best attack
                if (target.Count > 0 && SynchronizationHelper.TryGetBestAttackInRange(context, targetNodes, playerUnit, out attack))
                {
                    // The synchronized attack is made free.
                    attack.SetCost(0);
                    return true;
                }

                return false;
            }
        }

        private bool TryGetPerpetualAction(ISynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            attack = null;
            
            // Check if any attack trigger the perpetualAction or already Trigger it.
            bool attackTriggerPerpetualAction = false;
            using (context.PoolAttacks(out List<AttackContext> contextAttacks))
            using (contextAttacks.PoolAttackers(out List<CharacterInstance> attackers))
            {
                foreach (AttackContext currentAttack in contextAttacks)
                {
                    if (currentAttack.HasAbility(_perpetualAction))
                    {
                        // The trigger counts if this unit is already the recorded target of the
                        // perpetual action, or if applying the status to the unit succeeds.
                        if (currentAttack.PerpetualAction.triggered == playerUnit || _attackStatus.ApplyStatus(currentAttack, playerUnit))
                        {
                            attackTriggerPerpetualAction = true;
                            break;
                        }
                    }
                }
            }
            if(!attackTriggerPerpetualAction)
            {
                return false;
            }

            //Search for potential pivot
            if (!SynchronizationHelper.TryGetPerpetualActionTarget(context, playerUnit, _range, out Node targetPivot))
            {
                return false;
            }

            //Get the best attack
            using (PoolStatusPreviews(context, out Dictionary<CharacterInstance, PoolableList<Status>> preview))
            {
                // The status transaction lock wraps the temporary application, so the attack is
                // built as if the expected statuses were already present.
                using (_unitsData.LockStatusTransactionsScope())
                {
                    // The expected statuses are added, the attack is built, then the same statuses
                    // are removed again with toggle false.
                    Preview(preview, true);                    

                    attack = context.CreateSynchronizedAttack(playerUnit, playerUnit.CurrentNode, targetPivot);

                    Preview(preview, false);
                }
                // The per-character status lists are pooled separately from the dictionary and are
                // freed here explicitly.
                preview.FreeValuesAndClear();
                // Once a pivot is found, the method reports success without further validating the
                // created attack.
                return true;
            }            
        }

        private PoolableDictionary<CharacterInstance, PoolableList<Status>> PoolStatusPreviews(ISynchronizationContext context, out Dictionary<CharacterInstance, PoolableList<Status>> preview)
        {
            PoolableDictionary<CharacterInstance, PoolableList<Status>> pool = PoolableDictionary<CharacterInstance, PoolableList<Status>>.Pool(out preview);
            
            // Once the base attack has been executed, no preview is collected and the dictionary
            // stays empty.
            if (context.Attack.HasBeenExecuted) return pool;

            using (context.PoolAttacks(out List<AttackContext> attacks))
            {
                foreach (AttackContext attack in attacks)
                {
                    using (attack.PoolAllTargets(out List<Target> targets))
                    {
                        foreach (Target target in targets)
                        {
                            if (target.TryGetCharacterTarget(out CharacterInstance instance))
                            {
                                using (attack.TargetsDataContext.PoolExpectedAddedStatuses(instance, out List<Status> instanceStatuses))
                                {
                                    if(!preview.TryGetValue(instance, out PoolableList<Status> statuses))
                                    {
                                        // Each character gets exactly one pooled list, created on
                                        // first sight; the caller frees it.
                                        statuses = PoolableList<Status>.Pool();
                                        preview[instance] = statuses;
                                    }
                                    // Statuses from several attacks on the same character merge,
                                    // with nulls and duplicates dropped.
                                    statuses.List.AddRangeNotNullNoDuplicate(instanceStatuses);
                                }
                            }
                        }
                    }
                }
                return pool;
            }
        }

        private void Preview(Dictionary<CharacterInstance, PoolableList<Status>> preview, bool toggle)
        {
            foreach (KeyValuePair<CharacterInstance, PoolableList<Status>> pair in preview)
            {
                // The same call both applies and removes the previewed statuses, depending on
                // toggle.
                pair.Key.AddStatuses(pair.Value.List, toggle);
            }
        }
    }
}
