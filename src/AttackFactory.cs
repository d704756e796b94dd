/*
 * Builds AttackContext objects for the tactic map and runs each one through a serialized, ordered
 * list of AttackComputer steps. Each Create method takes a context from a static pool and resets
 * it to the graph, attacker, origin and pivot. It then sets what its kind of attack needs, such as
 * range, base, owner, history, type or the special-action flag, and calls ComputeAttack. GetAttack
 * instead reuses one lazily created shared context, which is also exposed as CurrentAttack.
 * ComputeAttack first clears the graph's path modifiers unless a LockClearGraphScope is open.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AttackFactory", menuName = "ValleLia/TacticMap/Attack/AttackFactory")]
    public class AttackFactory : RentetorScriptableObject
    {
        /// <summary>
        /// Applied in array order to each computed attack.
        /// </summary>
        [SerializeField] private AttackComputer[] _computers;

        private AttackContext _context;
        /// <summary>
        /// Created on first access and reused afterward. GetAttack and CurrentAttack share this one
        /// instance, unlike the pooled contexts that the Create methods return.
        /// </summary>
        private AttackContext Context => _context ??= new AttackContext();
        /// <summary>
        /// Set only by SLockClearGraphScope; while it is true, ComputeAttack leaves the graph's
        /// path modifiers in place.
        /// </summary>
        private bool LockClearGraph { get; set; }

        public AttackContext CurrentAttack => Context;

        public AttackContext CreateAttack(TacticMapGraph graph, CharacterInstance attacker, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            // Only the graph and origin are required here; attacker and pivot pass through to
            // TryReset as given.
            if (graph == null || origin == null) return null;

            // Unlike in GetAttack, the result of TryReset is not checked, so the attack is always
            // computed.
            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);

            ComputeAttack(attack, graph);

            return attack;
        }

        public AttackContext CreateProxyAttack(TacticMapGraph graph, CharacterInstance attacker, CharacterInstance owner, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            if (graph == null || origin == null) return null;

            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);
            // Records an owner separate from the attacker before the computers run.
            attack.SetOwner(owner);

            ComputeAttack(attack, graph);

            return attack;
        }

        public AttackContext CreateAttack
        (
            ISynchronizationContext synchronization,
            TacticMapGraph graph,
            CharacterInstance attacker,
            Pathfinding.Node origin,
            Pathfinding.Node pivot,
            AttackRangeContext range
        )
        {
            // All five references are required; if any is null, null is returned before a pooled
            // context is taken.
            if (synchronization == null || graph == null || attacker == null || origin == null || pivot == null)
                return null;

            AttackContext result = StaticPooler<AttackContext>.Get();
            result.TryReset(graph, attacker, origin, pivot);

            result.AttackType = EAttackType.Synchronization;

            // The range goes through RangeContext.Copy, and the base is the synchronization's own
            // attack.
            result.RangeContext.Copy(range);
            result.SetBase(synchronization.Attack);

            // History holds the synchronization's attack once, if it is non-null, followed by
            // every attack it synchronizes, which are added without that filtering.
            result.PreviousAttacks.AddNotNullNoDuplicate(synchronization.Attack);
            result.PreviousAttacks.AddRange(synchronization.GetSynchronizedAttacks());

            ComputeAttack(result, graph);

            return result;
        }

        public AttackContext CreateAttack
        (
            AttackContext previous,
            TacticMapGraph graph,
            CharacterInstance attacker,
            Pathfinding.Node origin,
            Pathfinding.Node pivot
        )
        {
            // attacker must not be null, because its AttackRange is read here before the called
            // overload runs its checks.
            return CreateAttack(previous, graph, attacker, origin, pivot, attacker.AttackRange);
        }

        public AttackContext CreateAttack
        (
            AttackContext previous,
            TacticMapGraph graph,
            CharacterInstance attacker,
            Pathfinding.Node origin,
            Pathfinding.Node pivot,
            Vector2Int attackRange
        )
        {
            // previous must not be null, because its base and history are read below.
            if (graph == null || attacker == null || origin == null || pivot == null) return null;

            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);

            attack.SetRange(attackRange);

            // The new attack inherits the chain's base and records previous, then previous's own
            // history, skipping nulls and duplicates. For example, if previous is B with history
            // [A], the new history is [B, A].
            attack.SetBase(previous.GetBase());
            attack.PreviousAttacks.AddNotNullNoDuplicate(previous);
            attack.PreviousAttacks.AddRangeNotNullNoDuplicate(previous.PreviousAttacks);

            ComputeAttack(attack, graph);

            return attack;
        }

        public AttackContext CreateAttack(AttackRangeContext range, TacticMapGraph graph, CharacterInstance attacker, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            if (graph == null || attacker == null ||  origin == null || pivot == null) return null;

            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);

            // Has no base or history: the attack starts fresh with the given range.
            attack.RangeContext.Copy(range);

            ComputeAttack(attack, graph);

            return attack;
        }

        public AttackContext CreateSpecialActionAttack(TacticMapGraph graph, CharacterInstance attacker, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            if (graph == null || origin == null) return null;

            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);
            // Set before ComputeAttack so that the computers already see the flag.
            attack.IsSpecialAction = true;

            ComputeAttack(attack, graph);

            return attack;
        }

        public AttackContext CreateSpecialActionAttack(AttackContext previous, CharacterInstance attacker, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            if (previous == null || previous.Graph == null || origin == null)
                return null;

            // The graph is taken from previous rather than from a parameter.
            TacticMapGraph graph = previous.Graph;

            AttackContext attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, attacker, origin, pivot);
            attack.IsSpecialAction = true;

            attack.SetBase(previous.GetBase());
            attack.PreviousAttacks.AddNotNullNoDuplicate(previous);
            attack.PreviousAttacks.AddRangeNotNullNoDuplicate(previous.PreviousAttacks);

            ComputeAttack(attack, graph);

            return attack;
        }

        /// <summary>
        /// Requires a valid previous attack (see : <seealso cref="AttackContext.GetBase"/>).
        /// </summary>
        public AttackContext CreateExtraAttack(AttackContext previous, Pathfinding.Node pivot)
        {
            // Keeps previous's attacker as the attacking character.
            return CreateExtraAttack(previous, previous.Attacker, pivot);
        }
        public AttackContext CreateExtraAttack(AttackContext previous, CharacterInstance attacker, Pathfinding.Node pivot)
        {
            // Goes through the chained overload. Range therefore comes from attacker.AttackRange,
            // origin is previous's origin, and base and history come from previous.
            AttackContext attack = CreateAttack(previous, previous.Graph, attacker, previous.Origin, pivot);
            // The owner is always previous's attacker, even when a different attacker is passed.
            attack.SetOwner(previous.Attacker);
            attack.AttackType = EAttackType.Extra;

            // Linked to previous as a complementary attack before its targets are merged in.
            previous.AddComplementaryAttack(attack);
            //include targets of this extra in the previous

            using (attack.PoolAllTargets(out List<Target> targets))
            {
                // Each target of the extra that previous does not already target is added to
                // previous as external, so previous also covers the extra's targets.
                foreach (var target in targets)
                    if (!previous.IsTarget(target)) 
                        previous.TargetsContext.AddExternal(target);                       
            }

            return attack;
        }

        internal AttackContext GetAttack(TacticMapGraph graph, CharacterInstance attacker, Pathfinding.Node origin, Pathfinding.Node pivot)
        {
            if (graph == null || attacker == null || origin == null) return null;
            // When TryReset returns false, the shared context is returned as it stands, without
            // recomputing. Because callers share this instance, a later GetAttack overwrites the
            // result of an earlier one.
            if (!Context.TryReset(graph, attacker, origin, pivot)) return Context;

            ComputeAttack(Context, graph);

            return Context;
        }

        /// <summary>
        /// Prevents the graph's path modifiers from being cleared while the returned scope is not disposed.
        /// </summary>
        internal IDisposable LockClearGraphScope()
        {
            // Wrap several Create calls in a using block so that path modifiers are not cleared
            // between their computations.
            return new SLockClearGraphScope(this);
        }

        private void ComputeAttack(AttackContext attack, TacticMapGraph graph)
        {
            // Otherwise each computation starts from a graph with no path modifiers.
            if (!LockClearGraph)
                graph.ClearPathModifiers();

            for (int i = 0, c = _computers.Length; i < c; i++)
                _computers[i].Apply(attack);
        }

        /// <summary>
        /// The lock is a single bool, not a count, so disposing any scope unlocks the factory even
        /// while another scope is still open; a default instance with no factory does nothing.
        /// </summary>
        private struct SLockClearGraphScope : IDisposable
        {
            private AttackFactory _factory;

            public SLockClearGraphScope(AttackFactory factory)
            {
                _factory = factory;
                if (_factory.IsNotNull())
                    _factory.LockClearGraph = true;
            }

            public void Dispose()
            {
                if (_factory.IsNotNull())
                    _factory.LockClearGraph = false;
            }
        }
    }

}
