/*
 * Holds the state of picking targets for a prop interaction: the first selected node, further
 * targets, the nodes allowed as targets and whether a confirming click is pending. TrySetTarget
 * advances this state on each click, Pop undoes one step, CanValidate tells when the choice is
 * complete, and Reset clears everything for reuse. What is allowed after the first click comes
 * from the prop modules on that node, looked up through TacticMap.
 */
using System.Collections.Generic;
using Rentetor.Helpers;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.Tools.Audio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class InteractibleContext
    {
        /// <summary>
        /// Both lists are preallocated for 100 nodes. An empty ValidTargets means any node is
        /// accepted.
        /// </summary>
        public List<Node> AdditionalsTargets = new List<Node>(100);
        public List<Node> ValidTargets = new List<Node>(100);

        internal TacticMapCamera Camera;

        public TacticMapGraph TacticMap;
        public AudioPlayer AudioPlayer;
        public CharacterInstance User;
        public AudioEvent AudioEvent;
        public Node SelectedNode { get; private set; }
        public bool DrawingAttack { get; set; }

        int RequiredAdditionalTargetsCount { get; set; }
        bool RequiredConfirmation { get; set; }
        public bool PlayBeforeAnimDelay;

        public void Reset()
        {
            TacticMap = null;
            User = null;
            SelectedNode = null;
            Camera = null;
            AudioPlayer = null;
            AudioEvent = null;
            RequiredAdditionalTargetsCount = 0;
            AdditionalsTargets.Clear();
            ValidTargets.Clear();
            RequiredConfirmation = false;
            DrawingAttack = false;
        }

        /// <summary>
        /// The choice is complete when there is a user and a selected node, exactly the required
        /// number of additional targets has been picked, and no confirmation is pending.
        /// </summary>
        public bool CanValidate()
        {
            return
                User.IsNotNull() &&
                SelectedNode is not null &&
                AdditionalsTargets.Count == RequiredAdditionalTargetsCount &&
                !RequiredConfirmation;
        }

        /// <summary>
        /// Example with an attack provider on node X whose preview hits nodes. The first click on X
        /// selects it, limits ValidTargets to X and asks for confirmation, so CanValidate is false.
        /// A second click on X clears the confirmation and returns true, while a click on any other
        /// node is rejected.
        /// </summary>
        public bool TrySetTarget(Node node)
        {
            if (ValidTargets.Count > 0 && !ValidTargets.Contains(node))
            {
                return false;
            }
            if (RequiredConfirmation)
            {
                RequiredConfirmation = false;
                return true;
            }
            if (SelectedNode is null)
            {
                FillValidTargets(node);
                return true;
            }
            else
            {
                // Later clicks add distinct additional targets; a node already picked returns
                // false.
                return TryAddTarget(node);
            }
        }

        public bool TryGetLastTarget(out Node target)
        {
            // Prefers the latest additional target and falls back to SelectedNode when that yields
            // null.
            target = AdditionalsTargets.Last() ?? SelectedNode;
            return target is not null;
        }

        /// <summary>
        /// Undoes one step: the latest additional target if there is one, otherwise the selection
        /// together with its requirements. last is true when no additional target was left, and the
        /// return value tells whether anything was removed.
        /// </summary>
        public bool Pop(out bool last)
        {
            RequiredConfirmation = false;
            if (AdditionalsTargets.Count > 0)
            {
                last = false;
                AdditionalsTargets.RemoveLast();
                return true;
            }
            else
            {
                last = true;
                if (SelectedNode is not null)
                {
                    SelectedNode = null;
                    RequiredAdditionalTargetsCount = 0;
                    ValidTargets.Clear();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void PlaySfx(Prop prop, bool beforeAnimDelay)
        {
            if (PlayBeforeAnimDelay == beforeAnimDelay)
            {
                // Uses the prop origin's elevated position, or the default value when prop or
                // origin is null.
                AudioPlayer.SafePlay(AudioEvent, prop?.Origin?.ElevatedPosition ?? default);
            }
        }
        void FillValidTargets(Node node)
        {
            SelectedNode = node;
            ValidTargets.Clear();
            // An attack preview takes precedence. Only without one does an additional-targets
            // module on the node set the required count and fill ValidTargets; with neither,
            // ValidTargets stays empty.
            if (TrySetupAttackNodes(node))
            {
                return;
            }

            if (TacticMap.TryFindPropModuleGeneric<IAdditionalTargetsInteractible>(node, out var switchModule))
            {
                RequiredAdditionalTargetsCount = switchModule.AdditionalTargetsCount();
                switchModule.FillValidTargets(this);
                return;
            }
        }
        bool TrySetupAttackNodes(Node node)
        {
            if (TacticMap.TryFindPropModuleGeneric<IInteractibleAttackProvider>(node, out var provider) is false)
            {
                RequiredConfirmation = false;
                return false;
            }
            using (var attackContext = provider.GetAttackPreview(this, node))
            {
                if (attackContext == null)
                {
                    RequiredConfirmation = false;
                    return false;
                }
                var nodes = attackContext.AoeContext.Nodes;
                ValidTargets.AddNotNullNoDuplicate(node);
                // Confirmation is asked only when the preview's AOE has nodes. The preview is
                // disposed when the using block ends.
                RequiredConfirmation = nodes.SafeCount() > 0;
                return nodes.SafeCount() > 0;
            }
        }

        bool TryAddTarget(Node node)
        {
            if (AdditionalsTargets.Contains(node))
            {
                return false;
            }
            AdditionalsTargets.Add(node);
            return true;
        }
    }
}
