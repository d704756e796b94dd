/*
 * Paints a tile at the origin of each nanites cloud found on the tactic map, using the assigned
 * painter view.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(NanitesCloudPlaceholderView))]
    internal class NanitesCloudPlaceholderView : SubGraphPainter
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private PainterView _painter;

        private PoolableList<NanitesCloud> _cache;
        /// <summary>
        /// Created on first access, so OnDestroy frees a list even if none was used; _cache is then
        /// reset so a later access would create a new one.
        /// </summary>
        private PoolableList<NanitesCloud> Cache => _cache ??= PoolableList<NanitesCloud>.Pool();
        
        private void OnDestroy()
        {
            Cache.Free();
            _cache = null;
        }
        
        protected override bool NeedsRedraw(Node target)
        {
            // Any inactive cloud left in Cache forces a redraw before the map is queried at all.
            foreach (NanitesCloud cloud in Cache.List) 
                if (!cloud.Active) return true;
            
            using (_flow.TacticMap.PoolPropModules(out System.Collections.Generic.List<NanitesCloud> clouds))
                return !Cache.List.Identical(clouds);
        }

        internal override void FetchAndDraw()
        {
            using (_flow.TacticMap.PoolPropModules(out System.Collections.Generic.List<NanitesCloud> clouds))
                foreach (NanitesCloud cloud in clouds)
                    Draw(cloud.Origin, _painter);
        }
        
        protected override void OnClear() => Cache.List.Clear();
    }
}
