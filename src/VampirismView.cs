/*
 * Asks the vampirism post-processor for the per-target heals of an attack, wraps each in a pooled
 * HealContext, stores it and prepares it on the heal manager. OnClear has the manager clean every
 * stored heal, then frees and clears the list.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using System.Collections.Generic;
    using UnityEngine;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.ValleLia.TacticMap.Heal;
    using Rentetor.Tools;

    internal class VampirismView : AttackView
    {
        [SerializeField] private VampirismAttackPostProcessor _vampirism;
        [SerializeField] private HealManager _healManager;
        
        
        private List<HealContext> Heals { get; set; } = new(10);

        protected override bool NeedsRedraw(AttackContext attack)
        {
            return base.NeedsRedraw(attack);
        }

        internal override void DrawAttack(AttackContext attack)
        {
            using (_vampirism.PoolHeals(attack, out var perTargetsHeals))
            {
                foreach (var data in perTargetsHeals)
                {
                    // Each dictionary-like entry becomes one pooled context, built from its key
                    // and value.
                    var healContext = HealContext.Pool(data.Key, data.Value);
                    Heals.Add(healContext);
                    
                    _healManager.PrepareHeal(healContext);
                }
            }
        }

        protected override void OnClear()
        {
            base.OnClear();
            
            foreach (var heal in Heals)
            {
                _healManager.CleanHeal(heal);
            }
            
            // The contexts are freed only after the manager has cleaned them, so it never receives
            // a pooled-away context.
            Heals.FreeAndClear();
        }
    }
}
