/*
 * Lets a switch prop act on other props standing on the nodes it controls. Nodes are registered
 * through AddInteractible, and each later query gathers the props on those nodes from the tactic
 * map. Running the switch runs each of those props, while target counts, valid targets and attack
 * previews are built from their modules. The switch's own animation always finishes before the
 * controlled props run, because the base constructor receives animBlocksFlow true.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// Prop module for an interactible Prop such as a Button or lever, which triggers the props it controls.
    /// </summary>
    public class InteractibleSwitch : Interactible, IAdditionalTargetsInteractible, IInteractibleAttackProvider
    {
        TacticMapGraph TacticMap { get; set; } = null;
        /// <summary>
        /// Pooled list of controlled nodes, taken in the constructor and returned in the finalizer.
        /// </summary>
        PoolableList<Node> ControlledNodes { get; set; } = null;

        public InteractibleSwitch(List<Sprite> activationAnimation, Prop fallback, string userAnimationOverride, int playAnimationAfterFrameDelay, InteractiblesConfig config) : base(activationAnimation, fallback, userAnimationOverride, playAnimationAfterFrameDelay, animBlocksFlow: true, config)
        {
            ControlledNodes = PoolableList<Node>.Pool();
        }
        ~InteractibleSwitch()
        {
            ControlledNodes.Free();
            ControlledNodes = null;
        }

        public void AddInteractible(TacticMapGraph tacticMap, Node node)
        {
            // The map is stored on every call, so the most recent one is used by all later
            // lookups.
            TacticMap = tacticMap;
            ControlledNodes.List.AddNotNullNoDuplicate(node);
        }
        /// <summary>
        /// True when the prop occupies any controlled node. Interactible.Run uses this to skip a
        /// switch that controls the prop being run.
        /// </summary>
        public bool Controls(Prop prop)
        {
            return prop.Nodes.ContainsAny(ControlledNodes.List);
        }
        public bool Controls(Node node)
        {
            return ControlledNodes.List.Contains(node);
        }

        public override string ToString()
        {
            return "InteractibleSwitch";
        }

        /// <summary>
        /// Collects the props on all controlled nodes first, then runs the base Run on each in
        /// turn.
        /// </summary>
        protected override IEnumerator PerformRun(InteractibleContext context)
        {
            using (var props = PoolableList<Prop>.Pool())
            {
                foreach (var node in ControlledNodes.List)
                {
                    TacticMap.FillPropsContainingNode(node, props.List);
                }

                foreach (var prop in props.List)
                {
                    yield return Run(context, prop);
                }
            }
        }

        /// <summary>
        /// Needs as many additional targets as the most demanding controlled module. With two
        /// controlled modules needing 1 and 2 the result is 2; with none it is 0.
        /// </summary>
        public int AdditionalTargetsCount()
        {
            using (PoolableList<IAdditionalTargetsInteractible>.Pool(out var controlled))
            {
                FillControlled(controlled);
                int max = 0;
                foreach (var controlledProp in controlled)
                {
                    max = Mathf.Max(max, controlledProp.AdditionalTargetsCount());
                }
                return max;
            }
        }

        public void FillValidTargets(InteractibleContext context)
        {
            using (PoolableList<IAdditionalTargetsInteractible>.Pool(out var controlled))
            {
                FillControlled(controlled);
                foreach (var controlledProp in controlled)
                {
                    controlledProp.FillValidTargets(context);
                }
            }
        }

        /// <summary>
        /// Merges the previews of controlled attack providers, each aimed at its module's Origin.
        /// Providers that are not PropModules, or that also want additional targets, are skipped.
        /// The merged context is taken from the pool at the first non-null preview and set up from
        /// the user's node toward target. Null is returned when no preview was produced; the shown
        /// caller disposes the result through a using block.
        /// </summary>
        public AttackContext GetAttackPreview(InteractibleContext context, Node target)
        {
            AttackContext attackContext = null;
            using (PoolableList<IInteractibleAttackProvider>.Pool(out var controlled))
            {
                FillControlled(controlled);
                foreach (var controlledProp in controlled)
                {
                    if (controlledProp is not PropModule controlledModule || controlledProp is IAdditionalTargetsInteractible)
                        continue;
                    using (var subContext = controlledProp.GetAttackPreview(context, controlledModule.Origin))
                    {
                        if (subContext == null)
                            continue;
                        if (attackContext == null)
                        {
                            var user = context.User;
                            attackContext = StaticPooler<AttackContext>.Get();
                            attackContext.TryReset(context.TacticMap, user, user.CurrentNode, target);
                        }
                        attackContext.Merge(subContext);
                    }
                }
            }
            return attackContext;
        }

        /// <summary>
        /// The switch is replaced by its fallback only when it controls at least one prop and every
        /// such prop has an IOneTimeInteractible module. With no controlled props it is kept.
        /// </summary>
        protected override bool AdditionalFallbackCondition(InteractibleContext context)
        {
            using (PoolableList<Prop>.Pool(out var controlledProps))
            {
                foreach (var node in ControlledNodes.List)
                {
                    TacticMap.FillPropsContainingNode(node, controlledProps);
                }
                if (controlledProps.IsNullOrEmpty())
                {
                    return false;
                }
                foreach (var prop in controlledProps)
                {
                    if (prop.TryGetModuleGeneric<IOneTimeInteractible>(out _) is false)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gathers the modules of type T from every prop on the controlled nodes into targets.
        /// </summary>
        void FillControlled<T>(List<T> targets)
        {
            using (PoolableList<Prop>.Pool(out var props))
            {
                foreach (var node in ControlledNodes.List)
                {
                    TacticMap.FillPropsContainingNode(node, props);
                }

                foreach (var prop in props)
                {
                    prop.Modules.FillCast(targets);
                }
            }
        }
    }
}
