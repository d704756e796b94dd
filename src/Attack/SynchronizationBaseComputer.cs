/*
 * Base for the reaction computers. Callers go through TryGetSynchronizedAttacks, which hands off
 * to the subclass's TryGetAttack. The helpers wrap a found attack, with or without a
 * special-action context, into a sync action that records this computer.
 */
namespace Rentetor.ValleLia.TacticMap.Attack
{
    public abstract class SynchronizationBaseComputer : RentetorScriptableObject
    {
        protected abstract bool TryGetAttack(SynchronizationContext context, out SSyncAction sync);

        public bool TryGetSynchronizedAttacks(SynchronizationContext context, out SSyncAction sync)
        {
            return TryGetAttack(context, out sync);
        }

        /// <summary>
        /// By default this finds nothing, and SetUp below does nothing.
        /// </summary>
        public virtual bool TryGetSync(SynchronizationPostProcessor.ComputationContext computation, out SSyncAction sync)
        {
            sync = default;
            return false;
        }

        public virtual void SetUp(SynchronizationPostProcessor.ComputationContext computation)
        {
        }

        protected SSyncAction GetSynchronizedAttack(AttackContext attack)
        {
            return new SSyncAction(this, attack);
        }

        protected SSyncAction GetSSynchronizedSpecialAction(AttackContext attack, SAContext saContext)
        {
            return new SSyncAction(this, attack, saContext);
        }
    }
}
