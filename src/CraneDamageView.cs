/*
 * Previews the damage of an interaction that the selected character is about to trigger on a prop
 * node. When the node holds a cannon module, its attack is previewed. When the node holds a
 * switch, each crane the switch controls has its attack previewed. Afterwards the attack preview's
 * current attack is drawn through the AoE view, which OnClear clears again.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class CraneDamageView : SubGraphPainter
    {
        [SerializeField] private BoolTarget _isInInteract;
        [SerializeField] private NodeReference _interactNode;
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;
        [SerializeField] private AoeView _aoeView;
        
        protected override bool NeedsRedraw(Node target) => true;

        internal override void FetchAndDraw()
        {
            // Nothing is drawn unless the character is in interaction and the node, the selected
            // character and the attack preview are all set; in that case even the base drawing
            // step is skipped.
            if(!_isInInteract.SafeGetValue() || _interactNode.IsNull() || _interactNode.Object == null || _selectedCharacter.IsNull() || _selectedCharacter.Object.IsNull() || _attackPreview.IsNull()) return;
            base.FetchAndDraw();

            if (_flow.TacticMap.TryFindPropModule(_interactNode.Object, out AeshiNeroCannon aeshiNeroCannon))
            {
                using AttackContext attackContext = aeshiNeroCannon.GetAttack(_flow.TacticMap);
                _attackPreview.Preview(attackContext);
            }

            if (_flow.TacticMap.TryFindPropModule(_interactNode.Object, out InteractibleSwitch interactibleSwitch))
            {
                PreviewCraneDamage(interactibleSwitch);
            }

            if (_attackPreview.CurrentAttack != null)
            {
                _aoeView.DrawAttack(_attackPreview.CurrentAttack);
            }
        }

        protected override void OnClear()
        {
            base.OnClear();
            if(!_isInInteract.GetValue()) return;
            _aoeView.Clear();
        }

        private void PreviewCraneDamage(InteractibleSwitch interactibleSwitch)
        {
            using var cranePool = _flow.TacticMap.PoolPropModules<Crane>();
            if (cranePool.List.IsNullOrEmpty()) return;
            foreach (Crane crane in cranePool.List)
            {
                // Cranes that this switch does not control are skipped. Each remaining crane's
                // attack context is disposed right after it is previewed.
                if (interactibleSwitch.Controls(crane.Prop) == false) continue;
                using AttackContext context = crane.GetAttack(_flow.TacticMap);
                _attackPreview.Preview(context);
            }
        }
    }
}
