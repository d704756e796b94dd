/*
 * Base type for pluggable adrenaline rules. Each subclass supplies one Compute for attacks and one
 * for paths, and callers reach them only through the public Apply forwards.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    public abstract class AdrenalineComputer : RentetorScriptableObject
    {
        protected abstract void Compute(AdrenalineContext context, AttackContext attack);
        protected abstract void Compute(AdrenalineContext context, PathContext path);

        public void Apply(AdrenalineContext context, AttackContext attack)
        {
            Compute(context, attack);
        }
        
        public void Apply(AdrenalineContext context, PathContext path)
        {
            Compute(context, path);
        }
    }
}
