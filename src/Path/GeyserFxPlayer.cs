/*
 * Plays a geyser effect and its sound when a moving unit has reached or passed the node that the
 * geyser post-processor picks for its attack. The step handler is registered with
 * CharacterInstanceView in Awake and unregistered in OnDestroy. On each step the component asks
 * the post-processor whether the path triggers an attack. It then scans the path's nodes to check
 * that the geyser node comes no later than the unit's current node.
 */
using System;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class GeyserFxPlayer : MonoBehaviour
    {
        [SerializeField] private FxHandle _geyserFx;
        [SerializeField] private GeyserPathPostProcessor _geyserPathPostProcessor;

        private System.Action<PathContext, EDirection, bool, float> _onPathAction;
        /// <summary>
        /// Built once and kept, so both registration calls pass the same delegate instance.
        /// </summary>
        private System.Action<PathContext, EDirection, bool, float> OnPathAction => _onPathAction ?? (_onPathAction = PlayWalkingFx);
        private void Awake()
        {
            Register(true);
        }

        private void OnDestroy()
        {
            Register(false);
        }

        private void Register(bool toggle)
        {
            // Only the per-step slot is filled; the start, end and jump-end slots get null. toggle
            // is true from Awake and false from OnDestroy.
            CharacterInstanceView.Listen(null, OnPathAction, null, null, toggle);
        }

        protected void PlayWalkingFx(PathContext path, EDirection direction, bool jump, float duration)
        {
            Node node = path.Owner.CurrentNode;
            TryGeyserFx(path, node, direction);
        }

        private void TryGeyserFx(PathContext path, Node node, EDirection direction)
        {
            CharacterInstance unit = path.Owner;
            // The attack is only a yes/no signal here, so it is disposed at once; the geyser out
            // value is what the scan needs.
            if (!_geyserPathPostProcessor.TryComputeAttack(path, out AttackContext attack, out Node geyser)) return;
            attack.Dispose();
            bool valid = false;
            // Scans from the path's start and sets valid only if the geyser node is met before or
            // at the unit's current node. Example: for nodes A, B, C with the geyser on B, a unit
            // on C gives true and a unit on A gives false.
            foreach (var nodeAlongPath in path.path.Nodes)
            {
                if (nodeAlongPath == geyser)
                {
                    valid = true;
                    break;
                }

                if (nodeAlongPath == node)
                {
                    break;
                }
            }

            // The effect plays at the unit's current node, not at the geyser node.
            if (valid) PlayGeyserFxOnNode(unit, node);
        }

        private void PlayGeyserFxOnNode(CharacterInstance unit, Node node)
        {
            // The effect's sorting order is one above the unit's renderer on the same sorting
            // layer, so it draws over the unit; the object layer is copied as well.
            CoroutineHelper.StartCoroutine(_geyserFx.Get(node.ElevatedPosition, false, unit.View.Renderer.sortingOrder + 1, unit.View.Renderer.sortingLayerName, null, unit.gameObject.layer).Play());
            _geyserPathPostProcessor.SFX(node);
        }
    }
}
