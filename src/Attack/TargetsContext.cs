/*
 * Collects the targets of one attack in three stores: a direct list, a TargetQueue whose head is
 * the actual target, and external targets that are also put in the direct list. ETargetFilter
 * values select views built from these stores on demand through FillTargets. This lets one context
 * answer live, potential, destroyed and hit queries without keeping separate lists. Copy and Merge
 * wrap each Target anew, and Reset clears all three stores.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class TargetsContext
    {
        /// <summary>
        /// All gives live direct targets, the live queue head and the rest of the queue. ActualOnly
        /// gives live direct targets and the head. PotentialOnly gives queue entries after the
        /// head. Destroyed gives dead direct targets plus the queue's dead list.
        /// KilledCharactersOnly narrows that to targets whose character died. Hit gives hit direct
        /// targets, a hit head and the queue's dead list.
        /// </summary>
        public enum ETargetFilter
        {
            All,
            ActualOnly,
            ActualOnlyWithComputeDamage,
            PotentialOnly,
            Destroyed,
            KilledCharactersOnly,
            Hit,
        }

        private List<Target> _targets;
        private TargetQueue _targetQueue;
        private List<Target> _externalTargets;

        private List<Target> Targets => _targets ??= new List<Target>(10);
        private TargetQueue TargetQueue => _targetQueue ??= new TargetQueue();
        private List<Target> ExternalTargets => _externalTargets ??= new List<Target>(10);

        public IReadOnlyList<Target> External => ExternalTargets;

        /// <summary>
        /// External targets go into both lists, so filter views include them like any direct target
        /// as well as exposing them through External.
        /// </summary>
        public void AddExternal(Target target)
        {
            Targets.Add(target);
            ExternalTargets.Add(target);
        }

        /// <summary>
        /// Only the direct list is checked for duplicates, so a character already queued by Enqueue
        /// can still be added here.
        /// </summary>
        public void Add(CharacterInstance target)
        {
            var newTarget = new Target(target);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        public void Add(CharacterInstance target, CharacterInstance spotlightProxy)
        {
            var newTarget = new Target(target, spotlightProxy);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        /// <summary>
        /// Unlike the other Add overloads, this one skips a destructible that any direct or queued
        /// target already matches.
        /// </summary>
        public void Add(Destructible destructible, Node targetNode)
        {
            foreach (var target in Targets)
            {
                if (target.Matches(destructible))
                    return;
            }

            if (TargetQueue.HasTarget(destructible))
                return;

            var newTarget = new Target(destructible, targetNode);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        public void Add(VehicleInstance vehicle)
        {
            var newTarget = new Target(vehicle);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        public void Add(BossModuleInstance bossModule, Node targetNode)
        {
            var newTarget = new Target(bossModule, targetNode);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        public void Add(MinerInstance miner)
        {
            var newTarget = new Target(miner);
            Targets.AddNotNullNoDuplicate(newTarget);
        }

        /// <summary>
        /// A direct target with the same character and the same spotlight proxy is moved from the
        /// direct list to the end of the queue, keeping the same Target object and avoiding a
        /// double listing; otherwise a new Target is queued.
        /// </summary>
        internal void Enqueue(CharacterInstance character, CharacterInstance spotlightProxy)
        {
            var target = Targets.Find(t => t.GetCharacterTarget() == character && t.SpotlightProxy == spotlightProxy);

            if (target == null)
                target = new Target(character, spotlightProxy);
            else
                Targets.Remove(target);

            TargetQueue.Add(target);
        }

        /// <summary>
        /// Only the queue is checked for an existing match, so a destructible already in the direct
        /// list is queued as well.
        /// </summary>
        internal void Enqueue(Destructible destructible, Node targetNode)
        {
            if (TargetQueue.HasTarget(destructible))
                return;

            var target = new Target(destructible, targetNode);
            TargetQueue.Add(target);
        }

        internal void Enqueue(VehicleInstance vehicle)
        {
            var target = new Target(vehicle);
            TargetQueue.Add(target);
        }

        public void Enqueue(BossModuleInstance bossModule, Node targetNode)
        {
            var target = new Target(bossModule, targetNode);
            TargetQueue.Add(target);
        }

        internal void Enqueue(MinerInstance miner)
        {
            var target = new Target(miner);
            TargetQueue.Add(target);
        }

        public void Reset()
        {
            Targets.Clear();
            TargetQueue.Clear();
            ExternalTargets.Clear();
        }

        public bool HasTarget(CharacterInstance unit, ETargetFilter targetType)
        {
            using var poolableList = GetPoolableTargetList(targetType);
            foreach (var target in poolableList)
            {
                if (target.Matches(unit))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Appends to toFill without clearing it; a filter value not handled here throws
        /// NotImplementedException.
        /// </summary>
        public void FillTargets(List<Target> toFill, ETargetFilter targetType)
        {
            switch (targetType)
            {
                case ETargetFilter.ActualOnly:
                    FillActualTargets(toFill);
                    break;
                case ETargetFilter.ActualOnlyWithComputeDamage:
                    FillActualTargetsWithComputeDamage(toFill);
                    break;
                case ETargetFilter.All:
                    // FillActualTargets runs first: its head lookup moves dead queue entries to
                    // the dead list before the entries after the head are added.
                    FillActualTargets(toFill);
                    TargetQueue.FillPotentialTargets(toFill);
                    break;
                case ETargetFilter.PotentialOnly:
                    TargetQueue.FillPotentialTargets(toFill);
                    break;
                case ETargetFilter.Destroyed:
                    FillKilledTargets(toFill, false);
                    break;
                case ETargetFilter.KilledCharactersOnly:
                    FillKilledTargets(toFill, true);
                    break;
                case ETargetFilter.Hit:
                    FillHitTargets(toFill);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Removes non-matching entries backwards after filling, which also drops any entries
        /// toFill held before the call whose type differs.
        /// </summary>
        public void FillTargets(List<Target> toFill, ETargetFilter targetFilter, ETargetType targetType)
        {
            FillTargets(toFill, targetFilter);

            for (int i = toFill.Count - 1; i >= 0; i--)
            {
                if (toFill[i].TargetType != targetType)
                    toFill.RemoveAt(i);
            }
        }

        /// <summary>
        /// Unfiltered: includes dead direct targets and every queued and dead queue entry, skipping
        /// duplicates.
        /// </summary>
        public void FillAlltargets(List<Target> toFill)
        {
            toFill.AddRangeNotNullNoDuplicate(Targets);
            TargetQueue.FillAll(toFill);
        }

        public int GetTargetsCount(ETargetFilter targetType = ETargetFilter.All)
        {
            using var list = GetPoolableTargetList(targetType);
            return list.Count;
        }

        /// <summary>
        /// Dispose the returned list, as GetTargetsCount does with using, to hand it back to
        /// StaticPooler.
        /// </summary>
        public TargetList GetPoolableTargetList(ETargetFilter targetType = ETargetFilter.All)
        {
            var returned = TargetList.Get();
            FillTargets(returned, targetType);
            return returned;
        }

        public void Copy(TargetsContext context)
        {
            Reset();
            Merge(context);
        }

        /// <summary>
        /// Direct and external targets are added to this context's lists, but the queue is replaced
        /// by a copy of context's queue rather than combined. External copies are new objects,
        /// separate from the copies in the direct list.
        /// </summary>
        public void Merge(TargetsContext context)
        {
            foreach (var target in context.Targets)
            {
                Targets.AddNotNullNoDuplicate(new Target(target));
            }

            TargetQueue.Copy(context.TargetQueue);

            foreach (var target in context.ExternalTargets)
            {
                ExternalTargets.AddNotNullNoDuplicate(new Target(target));
            }
        }

        /// <summary>
        /// Removes matches from the direct list and the queue's live entries; external targets and
        /// the queue's dead list keep any match.
        /// </summary>
        public void Remove(BossInstance boss)
        {
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
                if (Targets[i].Matches(boss))
                {
                    Targets.RemoveAt(i);
                }
            }

            TargetQueue.Remove(boss);
        }

        public void Remove(Target target)
        {
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
                if (Targets[i].Matches(target))
                    Targets.RemoveAt(i);
            }

            TargetQueue.Remove(target);
        }

        /// <summary>
        /// Direct targets count only while alive; the queue contributes just its head, after dead
        /// entries ahead of it are moved out.
        /// </summary>
        private void FillActualTargets(List<Target> toFill)
        {
            foreach (var target in Targets)
            {
                if (target.IsAlive())
                    toFill.AddNotNullNoDuplicate(target);
            }

            if (TargetQueue.HasTarget(out var queuedTarget))
                toFill.AddNotNullNoDuplicate(queuedTarget);
        }

        /// <summary>
        /// Predicts survival: a direct target is kept only if IsAliveAfterDamage holds for its
        /// pending Damage, and the queue contributes its first surviving entry rather than its
        /// head.
        /// </summary>
        private void FillActualTargetsWithComputeDamage(List<Target> toFill)
        {
            foreach (var target in Targets)
            {
                if (target.IsAliveAfterDamage(target.Damage))
                    toFill.AddNotNullNoDuplicate(target);
            }

            if (TargetQueue.HasTargetWithComputeDamage(out var queuedTarget))
                toFill.AddNotNullNoDuplicate(queuedTarget);
        }

        /// <summary>
        /// Queued dead targets are appended; with charactersOnly, only those whose character died are kept.
        /// </summary>
        private void FillKilledTargets(List<Target> toFill, bool charactersOnly)
        {
            foreach (var target in Targets)
            {
                if (charactersOnly)
                {
                    if (target.CharacterDied())
                        toFill.AddNotNullNoDuplicate(target);
                }
                else
                {
                    if (target.IsAlive() == false)
                        toFill.AddNotNullNoDuplicate(target);
                }
            }

            // queuedStart marks where the queue's dead entries begin, so the character filter
            // below touches only them; direct targets were already filtered in the loop. Example:
            // two direct kills followed by three queued dead entries leave indices 2 to 4 to
            // check.
            int queuedStart = toFill.Count;
            TargetQueue.FillDeadTargets(toFill);

            if (charactersOnly)
            {
                for (int i = toFill.Count - 1; i >= queuedStart; i--)
                {
                    if (toFill[i].CharacterDied() == false)
                        toFill.RemoveAt(i);
                }
            }
        }

        private void FillHitTargets(List<Target> toFill)
        {
            foreach (var target in Targets)
            {
                if (target.IsHit)
                    toFill.AddNotNullNoDuplicate(target);
            }

            // The head of the queue is included when it was hit.
            if (TargetQueue.HasTarget(out var queuedTarget) && queuedTarget.IsHit)
                toFill.AddNotNullNoDuplicate(queuedTarget);

            // Dead queue entries are appended whether or not they were hit.
            TargetQueue.FillDeadTargets(toFill);
        }
    }
}
