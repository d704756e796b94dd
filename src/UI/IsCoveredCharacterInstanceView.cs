/*
 * Sets a flag when a living character stands on a node covered by any cover. It walks the tactic
 * map's Cover prop modules and stops at the first one that is active, has damage reduction above
 * zero and covers the unit's current node. A missing flow or map gives false.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class IsCoveredCharacterInstanceView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private BoolTarget _target;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            // The && chain stops early, so IsCovered only runs for a non-null living unit.
            _target.SafeSetValue((instance != null)
                && instance.Alive
                && IsCovered(instance));
        }

        private bool IsCovered(CharacterInstance instance)
        {
            if (_flow == null
                || _flow.TacticMap == null)
            {
                return false;
            }

            Node node = instance.CurrentNode;
            using (var covers = _flow.TacticMap.PoolPropModules<Cover>())
            {
                foreach (var cover in covers.List)
                {
                    if (IsCovered(node, cover))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsCovered(Node node, Cover cover)
        {
            // A cover with zero reduction does not count, even when it is active and covers the
            // node.
            return (cover.Active
                && cover.DamageReduction > 0
                && cover.IsCovered(node));
        }
        #endregion
    }
    // ************************************
}
