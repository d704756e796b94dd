/*
 * Previews revive heals for player units that the attack preview says will die but that the
 * bullet-proof processor can still revive with a heal. NeedsRedraw always answers true, so every
 * TryFetchAndDraw clears and rebuilds. OnClear first releases the previous pass's heal contexts
 * through the heal manager. FetchAndDraw then pools fresh contexts and hands each one to the heal
 * manager to prepare.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    internal class BulletProofPreview : SubGraphPainter
    {
        //  FIELDS  //
        [SerializeField] private BulletProofPostProcessor _bulletProof;
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private HealManager _healManager;
        
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        
        /// <summary>
        /// Heal contexts prepared in the current pass, kept so that OnClear can clean each one
        /// before the list is freed.
        /// </summary>
        private List<HealContext> _previews;

        //  PROPERTIES  //
        private List<HealContext> Previews => _previews ??= new List<HealContext>(10);
        
        //  METHODS  //
        internal override void FetchAndDraw()
        {
            base.FetchAndDraw();
            
            if (_flow.TacticMap == null) return;
            using (_playerParty.PoolActualPlayerUnits(out List<CharacterInstance> playerUnits))
            {
                foreach (CharacterInstance character in playerUnits)
                {
                    // A unit is previewed only when all three checks pass: it is revivable, it is
                    // predicted to die, and a heal amount is available.
                    if (!_bulletProof.CanRevive(character)) continue;
                    if (!_attackPreview.WillDie(character)) continue;
                    if(!_bulletProof.TryGetHeal(character, out int heal)) continue;
                    HealContext context = HealContext.Pool(character, heal);
                    Previews.Add(context);
                    _healManager.PrepareHeal(context);
                }
            }
        }

        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        protected override void OnClear()
        {
            base.OnClear();
            foreach (HealContext healContext in Previews)
            {
                _healManager.CleanHeal(healContext);
            }
            Previews.FreeAndClear();
        }
    }
}
