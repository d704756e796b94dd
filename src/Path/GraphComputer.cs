/*
 * Base for steps that change the pathfinding graph's blocking before a search. Public entry points
 * forward to protected hooks. Compute runs on each application, RecomputeTargetChanged runs when
 * the target changes, and ComputeCache or ClearCache runs when caching is turned on or off.
 * Subclasses check ComputedCache to skip work that the cache has already done.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    public abstract class GraphComputer : RentetorScriptableObject
    {
        protected bool ComputedCache { get; private set; }
        
        public void Apply(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            Compute(graph, selectedAgent, target);
        }

        public void ComputeTargetChanged(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            RecomputeTargetChanged(graph, selectedAgent, target);
        }

        public void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent, bool toggle)
        {
            // The flag is set before the hook runs, so a subclass sees ComputedCache as true while
            // it builds its cache.
            ComputedCache = toggle;
            if (toggle) ComputeCache(graph, selectedAgent);
            else ClearCache();
        }

        /// <summary>
        /// Resets stored lists; it is separate from ClearCache, which some subclasses use to undo
        /// their blocking.
        /// </summary>
        public virtual void Clear() { }

        protected abstract void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target);
        protected virtual void RecomputeTargetChanged(TacticMapGraph graph, CharacterInstance selectedAgent, Node target) { }
        protected abstract void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent);
        protected virtual void ClearCache() { }
    }
}
