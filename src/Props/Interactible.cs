/*
 * Runs an interactible prop's activation: it decides whether the prop will be swapped for a
 * fallback prop, plays an activation animation before or alongside the effect, then runs the
 * interactible modules of the affected prop and records the result in the tactic map history. Run
 * is the entry point, and PerformRun chooses which prop to affect; subclasses such as switches
 * override it to run the props they control. Preview paths from path-providing modules are joined
 * by Append into one PathContext. That path is recorded as a move, or a misc entry is recorded
 * when no path was produced.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// Prop module for an interactible Prop such as a Button, cannons, pulley, camp fire, etc...
    /// </summary>
    public class Interactible : PropModule
    {
        /// <summary>
        /// Frames of the activation animation; when null or empty, HasAnimation is false and
        /// ActivationAnim ends at once without sound.
        /// </summary>
        List<Sprite> _activationAnimation = null;
        Prop _fallback = null;
        InteractiblesConfig _config = null;

        public bool HasAnimation => !_activationAnimation.IsNullOrEmpty();
        public bool AnimBlocksFlow
        {
            get;
            private set;
        }
        public string UserAnimationOverride
        {
            get;
            private set;
        }
        public int PlayAnimationAfterFrameDelay
        {
            get;
            private set;
        }

        public Interactible(List<Sprite> activationAnimation, Prop fallback, string userAnimationOverride, int playAnimationAfterFrameDelay, bool animBlocksFlow, InteractiblesConfig config)
        {
            _activationAnimation = activationAnimation;
            _fallback = fallback;
            UserAnimationOverride = userAnimationOverride;
            PlayAnimationAfterFrameDelay = playAnimationAfterFrameDelay;
            AnimBlocksFlow = animBlocksFlow;
            _config = config;
        }

        public bool CanBeActivated => true;

        public IEnumerator Run(InteractibleContext context)
        {
            // The fallback is used only if one was given and the subclass condition agrees. It is
            // registered on the prop before the animation starts so ActivationAnim can swap it in
            // at the end.
            bool hasFallBack = _fallback != null && AdditionalFallbackCondition(context);
            if (hasFallBack)
            {
                _prop.SetFallback(_fallback);
            }
            // The animation runs as its own coroutine so the effect can start while it plays. When
            // AnimBlocksFlow is true the effect waits for it; otherwise the final yield keeps Run
            // going until the animation is awaited.
            var animRoutine = CoroutineHelper.StartCoroutine(ActivationAnim(context, hasFallBack));
            if (AnimBlocksFlow) yield return animRoutine;
            yield return PerformRun(context);
            yield return animRoutine;
        }

        public override string ToString()
        {
            return "Interactible";
        }

        /// <summary>
        /// Registers the fallback with the prop as soon as the module is set up, independent of the
        /// per-run condition checked in Run.
        /// </summary>
        protected override void SetUp()
        {
            if (_fallback != null)
            {
                _prop.SetFallback(_fallback);
            }
        }

        IEnumerator ActivationAnim(InteractibleContext context, bool hasFallBack)
        {
            if (!HasAnimation) yield break;

            // PlaySfx is called twice with opposite flags, and the context plays only the call
            // matching its PlayBeforeAnimDelay. The sound therefore plays once, either before or
            // after the frame delay.
            context.PlaySfx(_prop, true);

            // Wait for few frames before playing the Anim
            yield return Tick.WaitForFrames(PlayAnimationAfterFrameDelay);
            context.PlaySfx(_prop, false);
            // The second argument is true only when no fallback will replace the prop.
            yield return _prop.PlayAnim(_activationAnimation, hasFallBack is false);
            // The prop's Fallback is checked again after the animation, before the swap.
            if (hasFallBack && _prop.Fallback != null)
            {
                _prop.ReplaceWithFallback();
            }
        }

        protected virtual IEnumerator PerformRun(InteractibleContext context)
        {
            return Run(context, _prop);
        }

        /// <summary>
        /// Runs the modules of prop. When prop is not this module's own prop, the first
        /// Interactible module found on it runs instead and this call ends, leaving history
        /// recording to that run.
        /// </summary>
        protected IEnumerator Run(InteractibleContext context, Prop prop)
        {
            using (prop.Modules.Pool(out var modules))
            {
                if (prop != _prop)
                {
                    foreach (var module in modules)
                    {
                        // A switch on the other prop that controls this module's prop is skipped,
                        // so two switches that control each other do not keep triggering one
                        // another.
                        if (module is InteractibleSwitch switcher)
                        {
                            if (switcher.Controls(_prop))
                            {
                                continue;
                            }
                        }
                        if (module is Interactible interactible)
                        {
                            yield return interactible.Run(context);
                            yield break;
                        }
                    }
                }
                PathContext path = null;
                foreach (var module in modules)
                {
                    // Every IInteractible module on the prop runs in order, each preceded by the
                    // configured delay when a config exists.
                    if (module is IInteractible i)
                    {
                        if (_config != null)
                        {
                            yield return new RentetorWaitForSeconds(_config.DelayBeforeActivation);
                        }
                        // Path previews toward the last chosen target are joined into one path.
                        // Each preview is disposed after Append copies its nodes, since Append
                        // never keeps next itself.
                        if (module is IInteractiblePathProvider pathProvider && context.TryGetLastTarget(out Node target))
                        {
                            using (var previewPath = pathProvider.GetPathPreview(context, target))
                            {
                                path = Append(path, previewPath);
                            }
                        }
                        yield return i.Run(context);
                    }
                }

                var history = context.TacticMap.History;
                // Without any path the action is recorded as a misc history entry; otherwise the
                // joined path is recorded with this prop and then disposed.
                if (path == null)
                {
                    history.RecordMisc();
                }
                else using (path)
                {
                    history.Record(path, prop);
                }
            }
        }

        /// <summary>
        /// Appends next to context and returns the joined path. A new path is started from next's
        /// owner's current node when context is null or has no target. Segment indices from next
        /// are shifted by the existing length. Example: context nodes [A, B] with target B, next
        /// nodes [B, C, D] with origin B. After AddRange the list is [A, B, B, C, D]; the duplicate
        /// at index 2 is removed and count drops to 1, so a line over next's 0..2 becomes 1..3,
        /// covering B to D.
        /// </summary>
        PathContext Append(PathContext context, PathContext next)
        {
            if (next == null) return context;

            Node target = context?.Target;
            if (target is null)
            {
                context = StaticPooler<PathContext>.Get();
                context.SetGraph(next.Graph);
                context.SetOwner(next.Owner);
                context.path.Nodes.Add(target = next.Owner.CurrentNode);
            }
            // If the path already ends at next's target, nothing is appended and next's cost is
            // not added.
            if (target == next.Target)
            {
                return context;
            }
            var pathA = context.path;
            int count = pathA.Nodes.Count;
            pathA.Nodes.AddRange(next.path.Nodes);
            if (target == next.Origin) pathA.Nodes.RemoveAt(count--);
            pathA.SetCost(pathA.Cost + next.Cost);

            foreach (var line in next.Lines)
                context.AddLine(count + line.startIndex, count + line.endIndex, line.direction);

            foreach (var climb in next.Climbs)
                context.AddClimb(count + climb.from, count + climb.to, climb.delta);

            foreach (var drop in next.Drops)
                context.AddDrop(count + drop.from, count + drop.to, drop.delta);

            foreach (var jump in next.Jumps)
                context.AddJump(count + jump.from, count + jump.to, jump.bonus);

            return context;
        }

        /// <summary>
        /// Subclasses can veto the fallback per run; the default always allows it.
        /// </summary>
        protected virtual bool AdditionalFallbackCondition(InteractibleContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Scriptable asset wrapper that refers to an InteractibleContext.
    /// </summary>
    [CreateAssetMenu(fileName = "InteractibleContextReference.reference.asset", menuName = "ValleLia/TacticMap/Props/InteractibleContextReference")]
    public class InteractibleContextReference : Tools.References.Reference<InteractibleContext>
    {
    }
}
