/*
 * Base class whose public Apply simply forwards an attack context to the subclass's Compute.
 */
namespace Rentetor.ValleLia.TacticMap.Attack
{
    public abstract class AttackComputer : RentetorScriptableObject
    {
        protected abstract void Compute(AttackContext attack);
        
        public void Apply(AttackContext attack)
        {
            Compute(attack);
        }
    }
}
