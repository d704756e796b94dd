/*
 * Base component for node-selector behaviour. Every hook does nothing by default, so a subclass
 * overrides only the hooks it needs. ModifyElevation returns the elevation it receives unchanged
 * unless overridden.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public abstract class NodeSelectorModule : MonoBehaviour
    {
        #region Static readonly


        #endregion

        #region Serialized fields


        #endregion

        #region Constructor



        #endregion

        #region Fields

        #endregion

        #region Properties
        

        #endregion
        
        #region Methods
        
        public virtual void ComputeHoveredNodes(NodeSelectorContext context) {}
        
        public virtual void Target(NodeSelectorContext context) {}

        public virtual void AfterTarget(NodeSelectorContext context) {}

        public virtual void Click(Node node) {}

        public virtual void Hide() {}

        public virtual int ModifyElevation(NodeSelectorContext context, int elevation) { return elevation; }
        
        #endregion
        
    }
}
