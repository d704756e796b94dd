/*
 * Paints the nodes covered by units' vigilance. The pre processor supplies the units that have
 * vigilance and fills their watched nodes into one pooled list, which is then drawn with a single
 * unflipped sprite. When _alwaysShow is set every such unit contributes. Otherwise only the unit
 * standing on Target does.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class VigilanceView : SubGraphPainter
    {
        #region Serialized Fields

        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private VigilancePathPreProcessor _preProcessor;

        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private bool _alwaysShow = true;

        #endregion

        #region Fetch Methods

        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        internal override void FetchAndDraw()
        {
            base.FetchAndDraw();
            
            // Both pooled lists are freed when their using blocks end.
            using (PoolableList<CharacterInstance> units = _preProcessor.GetUnitsWithVigilance())
            {
                using (PoolableList<Node> nodes = PoolableList<Node>.Pool())
                {
                    foreach (CharacterInstance unit in units.List)
                    {
                        // With _alwaysShow off, only a unit on the current Target adds nodes; if
                        // none stands there, the list stays empty and nothing is drawn.
                        if (unit.CurrentNode == Target || _alwaysShow)
                        {
                            // Each unit's nodes are appended to the same list, with includeExtend
                            // set to false.
                            _preProcessor.FillNodesInVigilance(_flow.TacticMap, unit, nodes.List, includeExtend: false);
                        }
                    }
                    
                    foreach (Node node in nodes.List)
                    {
                        Draw(node, _sprite, false, false);
                    }
                }
            }
        }

        #endregion
    }
}
