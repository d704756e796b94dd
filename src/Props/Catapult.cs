/*
 * Moves the using character in two legs: a jump onto the prop's elevated origin, then an arcing
 * flight to a chosen free node. After landing, the character's node is updated and path
 * post-processing runs. FillValidTargets offers free nodes in range as the single extra target.
 * GetPathPreview turns origin and target into a two-node path, which Run reuses for
 * post-processing before calling the AfterRun hook that subclasses override.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class Catapult : PropModule, IAdditionalTargetsInteractible, IInteractiblePathProvider
    {
        private CatapultConfig Config { get; set; }
        private bool _checkAltitude;
        private Vector2Int _range;
        private AnimationCurve _verticalOffsetCurve;
        private PathPostProcess _postProcess;

        public Catapult(CatapultConfig config, Vector2Int range, bool checkAltitude, Values.CurveValue curveAnim, PathPostProcess postProcess)
        {
            Config = config;
            _checkAltitude = checkAltitude;
            _range = range;
            _verticalOffsetCurve = curveAnim.GetValue;
            _postProcess = postProcess;
        }

        public IEnumerator Run(InteractibleContext context)
        {
            context.TryGetLastTarget(out Node target);
            CharacterInstance actor = context.User;

            // The jump direction runs from the actor's current node toward the prop origin, and it
            // is taken before the actor moves.
            EDirection direction = actor.CurrentNode.DirectionToNotAligned(Origin);
            // Both the routine list and the path come from pools. They are returned when the using
            // block ends, after AfterRun finishes.
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            using (PathContext path = GetPathPreview(context, target))
            {
                // First leg: the move to the elevated origin over JumpDuration and the jump
                // animation run together. Both are awaited before the flight starts, and the list
                // is cleared so the second wait covers only the second leg.
                CoroutineHelper.StartAndAddRoutine(actor.transform.LerpPosition(Config.JumpDuration, Origin.ElevatedPosition), routines);
                context.User.View.IncreaseSortingOrder();
                CoroutineHelper.StartAndAddRoutine(JumpAnim(actor, direction), routines);

                actor.View.ShowShadow(false);
                yield return routines.WaitForRoutines();
                routines.Clear();

                // Facing is recomputed from the origin to the target for the flight animation.
                direction = Origin.DirectionToNotAligned(target);


                // This takes a fixed .8 where the first leg takes Config.JumpDuration. The curve
                // shapes the vertical offset along the way.
                CoroutineHelper.StartAndAddRoutine(actor.transform.LerpPositionVerticalOffset(.8f, target.ElevatedPosition, _verticalOffsetCurve), routines);
                CoroutineHelper.StartAndAddRoutine(actor.View.PlayAnimRoutine("enter", direction), routines);
                
                yield return routines.WaitForRoutines();
                actor.View.ShowShadow(true);

                // The node is set only after landing. Post-processing then sees the two-node path
                // from Origin to target.
                actor.SetNode(target);
                yield return _postProcess.PostProcess(path);
                yield return AfterRun(path);
            }
        }

        /// <summary>
        /// One extra target is needed: the landing node.
        /// </summary>
        public int AdditionalTargetsCount() => 1;

        public void FillValidTargets(InteractibleContext context)
        {
            using (PoolableList<Node>.Pool(out List<Node> potentialTargets))
            {
                var map = context.TacticMap;
                // Only nodes that IsNodeFree accepts are kept, so occupied nodes in range can't be
                // landing spots. The pooled scratch list is released at the end.
                map.FillNodesInRange(Origin, _range, _checkAltitude, potentialTargets);
                foreach (var node in potentialTargets)
                {
                    if (map.IsNodeFree(node))
                    {
                        context.ValidTargets.AddNotNullNoDuplicate(node);
                    }
                }
            }
        }

        public PathContext GetPathPreview(InteractibleContext context, Node target)
        {
            // This is a pooled path that the caller must dispose; Run does so through its using
            // block.
            PathContext path = StaticPooler<PathContext>.Get();
            path.path.Nodes.Add(Origin);
            path.path.Nodes.Add(target);
            path.SetOwner(context.User);
            path.SetGraph(context.TacticMap);
            // One line joins path indices 0 and 1, oriented from the origin toward the target.
            path.AddLine(0, 1, Origin.DirectionToNotAligned(target));

            return path;
        }

        private IEnumerator JumpAnim(CharacterInstance actor, EDirection direction)
        {
            float animDuration = actor.View.GetAnimationDuration("jump", direction);
            // The jump animation is cut short by a set number of frames. For example, a 1 second
            // animation with 5 skipped frames of 0.05 seconds each is stopped after 0.75 seconds.
            float skippedFrameDuration = Config.JumpAnimFramesToSkip * Tick.FrameDuration;
            var jumpAnimRoutine = CoroutineHelper.StartCoroutine(actor.View.PlayAnimRoutine("jump", direction));
            yield return new RentetorWaitForSeconds(animDuration - skippedFrameDuration);
            jumpAnimRoutine.SafeStopIfRunning();
        }

        /// <summary>
        /// This hook runs after landing and post-processing. The base returns null, and Trampoline
        /// overrides it to count uses.
        /// </summary>
        protected virtual IEnumerator AfterRun(PathContext path)
        {
            return null;
        }
    }
}
