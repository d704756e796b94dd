/*
 * Holds the attack computed for the most recent target and answers whether it can be used.
 * UpdateController builds the attack from the map and draws it. IsValid and TryPerformAction both
 * check range and selection against that stored attack. TryPerformAction also requires a target
 * and a non-empty area-of-effect node list. BeforeUpdate copies the stored attack's extended graph
 * into the context, passing null before any attack exists.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    
    
    internal class SpecialActionAttackController : MonoBehaviour
    {
        [SerializeField] private AttackFactory _attackFactory;
        
        private AttackContext _currentAttack;

        internal void Init()
        {
            
        }

        internal void BeforeUpdate(SAContext context)
        {
            context.ExtendGraph.Copy(_currentAttack?.ExtendGraph);
        }
        
        internal void UpdateController(TacticMapGraph tacticMap, TacticMapView view, CharacterInstance unit, Node target)
        {
            // Replaces the stored attack on every update, so later checks always use the last
            // target passed here.
            _currentAttack = tacticMap.GetAttack(unit, target, _attackFactory);
            
            view.Draw(target, _currentAttack, true);
        }

        internal bool IsValid(Node target)
        {
            return _currentAttack.IsNodeInRange(target) && _currentAttack.ValidSelection();
        }
        
        internal bool TryPerformAction(Node target)
        {
            // A null target or an empty area of effect fails before the range and selection
            // checks.
            if (target == null || _currentAttack?.AoeContext == null || _currentAttack.AoeContext.Nodes.IsNullOrEmpty())
                return false;
            
            return _currentAttack.IsNodeInRange(target) && _currentAttack.ValidSelection();
        }
    }
}
