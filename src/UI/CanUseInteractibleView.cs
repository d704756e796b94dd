/*
 * For the prop this element shows, works out four things and writes each to its own boolean
 * target: whether it has an interaction, whether the selected character can use it, whether it
 * should be previewed and whether it offers an exit. SetUp finds the prop's own Interactible and
 * the switch tied to it. It then combines the hovered node, the interactible context and the
 * selected character into the preview decision. Changes to the selection, the hover and the
 * character all lead back into SetUp with the current prop.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class CanUseInteractibleView : PropUiElement
    {
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CanUseInteractible _canUseInteractible;
        /// <summary>
        /// Shared list of previewed props. This view adds at most one entry to it, remembered in
        /// _previewedInstance.
        /// </summary>
        [SerializeField] private PropList _previewedInteractibles;

        [SerializeField] private BoolTarget _hasInteractibleTarget;
        [SerializeField] private BoolTarget _canUseInteractibleTarget;
        [SerializeField] private BoolTarget _previewInteractibleTarget;
        [SerializeField] private BoolTarget _canExitInteractibleTarget;

        [SerializeField] private InteractibleContextReference _interactibleContext;

        private Action _onCharacterChangeCallback;
        private Action _onCharacterUpdateCallback;

        private Action OnCharacterChangeCallback => _onCharacterChangeCallback ?? (_onCharacterChangeCallback = () => { OnCharacterChange(); });
        private Action OnCharacterUpdateCallback => _onCharacterUpdateCallback ?? (_onCharacterUpdateCallback = () => { OnCharacterUpdate(); });

        private CharacterInstance _registeredCharacter;
        /// <summary>
        /// Prop that this view added to _previewedInteractibles, or null. It is removed at the
        /// start of every SetUp.
        /// </summary>
        private Prop _previewedInstance;

        protected override void SetUp(Prop instance)
        {
            // Listeners and the preview entry this view last added are dropped first, so every
            // early return leaves no stale registration or list entry.
            Register(false);
            _previewedInteractibles.Remove(_previewedInstance);
            _previewedInstance = null;

            if (instance == null || !instance.Active)
            {
                _canUseInteractibleTarget.SafeSetValue(false);
                _previewInteractibleTarget.SafeSetValue(false);
                _hasInteractibleTarget.SafeSetValue(false);
                _canExitInteractibleTarget.SafeSetValue(false);

                return;
            }

            bool hasSelfInteractible = instance.TryGetModule(out Interactible selfInteractible);
            bool controlledBySwitch = IsControlledBySwitch(instance, out InteractibleSwitch interactibleSwitch, out bool switchIsSelf);

            // && binds tighter than ||, so this reads as (active prop with an active own
            // Interactible) || controlled by a switch || has an IInteractible. The null and Active
            // checks guard only the first part; the early return above already covers them.
            bool hasInteractible = instance != null
                                && instance.Active
                                && hasSelfInteractible && selfInteractible.Active
                                || controlledBySwitch
                                || instance.TryGetIInteractible(out _);

            // Listeners stay registered only while the prop has an interaction to evaluate.
            Register(hasInteractible);
            _hasInteractibleTarget.SafeSetValue(hasInteractible);

            if (!hasInteractible)
            {
                _canUseInteractibleTarget.SafeSetValue(false);
                _previewInteractibleTarget.SafeSetValue(false);

                return;
            }

            CharacterInstance selectedCharacter = _selectedCharacter.SafeGetObject();

            // The prop counts as usable if the character may use either the prop's own
            // Interactible or the switch found for it. Either argument can be null here.
            bool canUseInteractible = _canUseInteractible.IsValidInteractible(selectedCharacter, selfInteractible)
                                   || _canUseInteractible.IsValidInteractible(selectedCharacter, interactibleSwitch);

            bool previewInteraction = PreviewInteraction(instance,
                                                         interactibleSwitch,
                                                         controlledBySwitch,
                                                         selfInteractible,
                                                         switchIsSelf,
                                                         canUseInteractible);

            bool canExit = CanExit();

            _canUseInteractibleTarget.SafeSetValue(canUseInteractible);
            _previewInteractibleTarget.SafeSetValue(previewInteraction);
            _canExitInteractibleTarget.SafeSetValue(canExit);

            if (previewInteraction)
            {
                _previewedInteractibles.Add(instance);
                _previewedInstance = instance;
            }
        }

        /// <summary>
        /// Returns true when a switch in the map sits on this prop or controls it. Props with
        /// neither interactible kind, and props whose ExplorerCristal has an owner, return false.
        /// When no switch matches, the out parameter still receives the prop's own
        /// InteractibleSwitch module if it has one.
        /// </summary>
        private bool IsControlledBySwitch(Prop instance, out InteractibleSwitch interactibleSwitch, out bool switchIsSelf)
        {
            if (!instance.TryGetIInteractible(out _) && !instance.TryGetModule(out Interactible _))
            {
                interactibleSwitch = null;
                switchIsSelf = false;

                return false;
            }

            if (instance.TryGetModule(out ExplorerCristal cristal)
             && cristal.Owner.IsNotNull())
            {
                interactibleSwitch = null;
                switchIsSelf = false;

                return false;
            }

            using (_flow.TacticMap.PoolPropModules(out List<InteractibleSwitch> switches))
            {
                foreach (InteractibleSwitch sw in switches)
                {
                    if (sw.Prop == instance)
                    {
                        interactibleSwitch = sw;
                        switchIsSelf = true;

                        return true;
                    }

                    if (sw.Controls(instance))
                    {
                        interactibleSwitch = sw;
                        // A controlling switch counts as self only when it is one of this prop's
                        // modules.
                        switchIsSelf = instance.Modules.Contains(interactibleSwitch);

                        return true;
                    }
                }

                switchIsSelf = instance.TryGetModule(out interactibleSwitch);

                return false;
            }
        }

        /// <summary>
        /// For a switch-controlled prop, the preview is on in three ways. First, the hover is on
        /// the prop or on the switch, or on a node the switch controls that is also on the prop.
        /// Second, the context targets lie on the switch. Third, the switch sits on the prop itself
        /// and is usable or touched by the hover.
        /// </summary>
        private bool PreviewInteraction(Prop instance, InteractibleSwitch interactibleSwitch, bool controlledBySwitch, Interactible selfInteractible, bool switchIsSelf,
                                        bool         canUseInteractible)
        {
            Node hoveredNode = _hoveredNode.SafeGetObject();

            if (!controlledBySwitch)
            {
                return PreviewInteractionNotControlledBySwitch(instance, interactibleSwitch, selfInteractible, hoveredNode);
            }

            // Grouped by precedence as (A && B) || C || (D && E). For example, hovering one of the
            // switch's nodes returns true even when the prop itself is not hovered.
            if (instance.Nodes.Contains(hoveredNode) && instance.TryGetModule(out Interactible _)
             || interactibleSwitch.ContainsNode(hoveredNode)
             || interactibleSwitch.Controls(hoveredNode)
             && instance.ContainsNode(hoveredNode))
            {
                return true;
            }

            if (PreviewCheckContext(interactibleSwitch))
            {
                return true;
            }

            return switchIsSelf && (canUseInteractible || interactibleSwitch.ContainsNode(hoveredNode) || interactibleSwitch.Controls(hoveredNode));
        }

        /// <summary>
        /// Previews when the hover is on the prop, as long as the prop has its own Interactible or
        /// its own switch module.
        /// </summary>
        private bool PreviewInteractionNotControlledBySwitch(Prop instance, InteractibleSwitch interactibleSwitch, Interactible selfInteractible, Node hoveredNode)
        {
            if (interactibleSwitch == null && selfInteractible == null)
            {
                return false;
            }

            return instance.ContainsNode(hoveredNode);
        }

        private bool PreviewCheckContext(InteractibleSwitch interactibleSwitch)
        {
            InteractibleContext context = _interactibleContext.SafeGetObject();

            if (context == null)
            {
                return false;
            }

            // True when the context's selected node or any of its additional targets lies on the
            // switch.
            return interactibleSwitch.ContainsNode(context.SelectedNode)
                || interactibleSwitch.Nodes.ContainsAny(context.AdditionalsTargets);
        }

        /// <summary>
        /// Reads Current, not the SetUp argument. Returns true only when the interactible context
        /// exists, lists Current's origin among its valid targets, and the prop has a SewerDrain
        /// module.
        /// </summary>
        private bool CanExit()
        {
            if (_interactibleContext.IsNull() || _interactibleContext.Object == null || Current == null || !_interactibleContext.Object.ValidTargets.Contains(Current.Origin))
            {
                return false;
            }

            return Current.TryGetModule(out SewerDrain _);
        }

        /// <summary>
        /// Selection changes and hover changes both go through the change callback, which
        /// re-attaches the character update listener and reruns SetUp.
        /// </summary>
        private void Register(bool toggle)
        {
            _selectedCharacter.Listen(this, OnCharacterChangeCallback, toggle);
            _hoveredNode.Register(this, OnCharacterChangeCallback, toggle);
            RegisterCharacter(toggle);
        }

        /// <summary>
        /// The previously tracked character is detached first, so at most one character update
        /// listener is attached at a time.
        /// </summary>
        private void RegisterCharacter(bool toggle)
        {
            if (_registeredCharacter)
            {
                _registeredCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, false);
                _registeredCharacter = null;
            }

            if (!toggle)
            { return; }

            CharacterInstance characterInstance = _selectedCharacter.SafeGetObject();

            if (characterInstance == null)
            { return; }

            characterInstance.RegisterUpdateCallback(OnCharacterUpdateCallback, toggle);
            _registeredCharacter = characterInstance;
        }

        private void OnCharacterChange()
        {
            RegisterCharacter(true);
            OnCharacterUpdate();
        }

        private void OnCharacterUpdate()
        {
            SetUp(Current);
        }
    }
}
