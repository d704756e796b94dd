/*
 * Tracks one main attack and the synchronized actions joined to it, and links contexts into a tree
 * through a parent reference and a list of children. Adding an action that carries an attack marks
 * that attack as a synchronization and registers it as complementary on the main attack.
 * IsAlreadyAttacker climbs to the root and walks down through every descendant, so it checks
 * attackers across the whole tree. Methods that return a PoolableList hand its disposal to the
 * caller.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class SynchronizationContext : ISynchronizationContext
    {
        private List<SSyncAction> _synchronizedAttacks;

        private AttackFactory Factory { get; set; }

        private SynchronizationContext PreviousSynchro { get; set; }
        /// <summary>
        /// Filled by the children's constructors, never by this context itself.
        /// </summary>
        private List<SynchronizationContext> NextSyncs { get; set; } = new(10);

        private List<SSyncAction> SynchronizedAttacks => _synchronizedAttacks ??= new(20);

        public AttackContext Attack { get; private set; }
        public TacticMapGraph Graph => Attack?.Graph;
        public bool AllowMiss => false;

        /// <summary>
        /// New attacks are built on the main attack's graph, with this context passed to the
        /// factory.
        /// </summary>
        public AttackContext CreateSynchronizedAttack(CharacterInstance attacker, Node origin, Node pivot, AttackRangeContext range = null) => Factory.CreateAttack(this, Attack.Graph, attacker, origin, pivot, range);

        public void AddSynchronizedAction(SSyncAction sync)
        {
            // The action is stored even without an attack, so a special-action-only entry still
            // counts through its Unit.
            SynchronizedAttacks.Add(sync);

            if (sync.Attack == null) return;
            sync.Attack.AttackType = EAttackType.Synchronization;

            Attack.AddComplementaryAttack(sync.Attack);
        }

        public bool IsAlreadyAttacker(CharacterInstance unit)
        {
            using (PoolAllAttackers(out var list))
            {
                return list.Contains(unit);
            }
        }

        /// <summary>
        /// The main attack comes first, then each synchronized attack, skipping nulls and
        /// duplicates. Dispose the returned pool to release the list.
        /// </summary>
        public PoolableList<AttackContext> PoolAttacks(out List<AttackContext> attacks)
        {
            var lst = PoolableList<AttackContext>.Pool(out attacks);

            attacks.AddNotNullNoDuplicate(Attack);
            foreach (var att in SynchronizedAttacks)
                attacks.AddNotNullNoDuplicate(att.Attack);

            return lst;
        }

        public SynchronizationContext(AttackContext context, AttackFactory factory)
            : this(context, null, factory) { }
        /// <summary>
        /// The child registers itself with its parent here, so it can be reached from the root as
        /// soon as it is constructed.
        /// </summary>
        internal SynchronizationContext(AttackContext context, SynchronizationContext previousSynchro, AttackFactory factory)
        {
            Attack = context;
            PreviousSynchro = previousSynchro;

            if(PreviousSynchro != null)
            {
                PreviousSynchro.NextSyncs.Add(this);
            }

            Factory = factory;
        }

        public IEnumerable<AttackContext> GetSynchronizedAttacks()
        {
            // Yields null for entries that hold only a special action.
            foreach (SSyncAction sync in SynchronizedAttacks) yield return sync.Attack;
        }

        internal IEnumerable<SynchronizationBaseComputer> GetComputers()
        {
            foreach (SSyncAction sync in SynchronizedAttacks) yield return sync.Computer;
        }

        internal void Fill(List<SSyncAction> syncs) => syncs.AddRange(SynchronizedAttacks);
        internal int GetSynchronizedAttacksCount() => SynchronizedAttacks.Count;
        public override string ToString() => Attack?.ToString() + $" { GetSynchronizedAttacksCount()} syncs";

        private bool IsAlreadyAttackerInThisRound(CharacterInstance unit)
        {
            if (Attack.Attacker == unit) return true;

            foreach (SSyncAction action in SynchronizedAttacks)
            {
                if (action.Unit == unit) return true;
            }

            return false;
        }

        /// <summary>
        /// Follows parent references until a context with no parent is reached.
        /// </summary>
        private SynchronizationContext GetRoot()
        {
            SynchronizationContext root = this;
            while(root.PreviousSynchro != null)
            {
                root = root.PreviousSynchro;
            }

            return root;
        }

        private PoolableList<SynchronizationContext> PoolAllContexts(out List<SynchronizationContext> contexts)
        {
            var lst = PoolableList<SynchronizationContext>.Pool(out contexts);
            var root = GetRoot();
            contexts.Add(root);
            root.FillNextContextsRecursive(contexts);

            return lst;
        }

        /// <summary>
        /// Each level adds its direct children before recursing. For root A with children B and C,
        /// where B has child D, the list reads A, B, C, D.
        /// </summary>
        private void FillNextContextsRecursive(List<SynchronizationContext> nextContexts)
        {
            nextContexts.AddRangeNotNullNoDuplicate(NextSyncs);

            foreach (var next in NextSyncs)
            {
                next.FillNextContextsRecursive(nextContexts);
            }
        }

        private PoolableList<CharacterInstance> PoolAllAttackers(out List<CharacterInstance> attackers)
        {
            // The context list is released when this method returns, while the attacker list goes
            // back to the caller.
            using var _1 = PoolAllContexts(out var contexts);
            var lst = PoolableList<CharacterInstance>.Pool(out attackers);

            foreach (SynchronizationContext context in contexts)
            {
                // The list may contain duplicates, and null where an action's Unit is null. It
                // only serves Contains checks.
                attackers.Add(context.Attack.Attacker);
                foreach (SSyncAction synchro in context.SynchronizedAttacks)
                {
                    attackers.Add(synchro.Unit);
                }
            }

            return lst;
        }
    }

    public struct SSyncAction
    {
        public SynchronizationBaseComputer Computer { get; private set; }
        public AttackContext Attack { get; private set; }
        public SAContext SpecialAction { get; private set; }
        public WeaponInstance WeaponInstance { get; internal set; }
        /// <summary>
        /// Prefers the attack's attacker, then the special action's user, and is null if neither
        /// exists.
        /// </summary>
        public CharacterInstance Unit => Attack?.Attacker ?? SpecialAction?.user;

        internal SSyncAction(SynchronizationBaseComputer computer, AttackContext attack, SAContext specialAction)
        {
            Computer = computer;
            Attack = attack;
            SpecialAction = specialAction;
            // Starts null and can be set later only from inside this assembly.
            WeaponInstance = null;
        }

        internal SSyncAction(SynchronizationBaseComputer computer, AttackContext attack) : this(computer, attack, null) { }

        public override string ToString()
        {
            return Attack?.ToString();
        }

    }
}
