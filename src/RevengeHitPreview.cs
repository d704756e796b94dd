/*
 * Previews the follow-up attacks an attack would set off, as produced by the revenge, moondrop and
 * bleeding post-processors. This runs inside a SimulateBurstClearDodgeScope built from the two
 * burst abilities. Each simulated attack is previewed, its AoE is drawn from the preview's current
 * attack, and it is then freed back to the static pool.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using UnityEngine;
    using Rentetor.ValleLia.Abilities;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.Tools;

    internal class RevengeHitPreview : AttackView
    {
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private RevengeHitPostProcessor _revengeHit;
        [SerializeField] private MoondropAttackPostProcessor _moondrop;
        [SerializeField] private BleedingAttackPostProcess _bleeding;
        [SerializeField] private AoeView _aoeView;
        [SerializeField] private Ability _burst;
        [SerializeField] private Ability _overrideBurst;

        internal override void DrawAttack(AttackContext attack)
        {
            // The scope stays open until every simulation has been previewed, so all of them see
            // the same simulated state.
            using (SimulateBurstClearDodgeScope.Pool(attack, _burst, _overrideBurst))
            using (PoolableList<AttackContext>.Pool(out var simulations))
            {
                // The three processors append to one list, so the simulations are previewed in
                // that order: revenge, moondrop, bleeding.
                _revengeHit.FillAttacks(attack, simulations);
                _moondrop.FillAttacks(attack, simulations);
                _bleeding.FillAttacks(attack, simulations);

                foreach (var simulation in simulations)
                {
                    _attackPreview.Preview(simulation);
                    _aoeView.DrawAttack(_attackPreview.CurrentAttack);
                    StaticPooler.Free(simulation);
                }
            }
        }
    }
}
