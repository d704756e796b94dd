/*
 * Runs every configured computer over an attack or a path and gathers their results in one
 * context. The factory owns a single context that it reuses: each public Compute resets it and
 * returns that same instance. A caller must therefore read or copy the values before the next
 * Compute call, which wipes them.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineFactory", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineFactory")]
    public class AdrenalineFactory : RentetorScriptableObject
    {
        [SerializeField] private AdrenalineComputer[] _computers;

        /// <summary>
        /// The one context shared by all calls on this asset.
        /// </summary>
        AdrenalineContext _context;
        private AdrenalineContext Context => _context ??= new AdrenalineContext();

        public AdrenalineContext Compute(AttackContext attack)
        {
            var context = Context;
            context.Reset();
            Compute(context, attack);
            return context;
        }
        
        public AdrenalineContext Compute(PathContext path)
        {
            var context = Context;
            context.Reset();
            Compute(context, path);
            return context;
        }

        private void Compute(AdrenalineContext context, AttackContext attack)
        {
            for (int i = 0, count = _computers.Length; i < count; i++)
            {
                _computers[i].Apply(context, attack);
            }
            
            // Complementary attacks are processed recursively into the same context without a
            // reset, so their gains add onto the main attack's totals for the same characters.
            foreach (var complementaryAttack in attack.ComplementaryAttacks)
            {
                Compute(context, complementaryAttack);
            }
        }

        private void Compute(AdrenalineContext context, PathContext path)
        {
            for (int i = 0, count = _computers.Length; i < count; i++)
            {
                _computers[i].Apply(context, path);
            }
        }
    }
}
