/*
 * Cycles the selected character through a party with a one-axis navigate input. Positive values
 * move forward and others move backward, skipping characters that fail CanSelect. The starting
 * point is the selected character, or else the party member standing on the node selector's
 * target. A new selection focuses the selector and the camera on that character's node.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.Tools;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class CharacterPartySelector : MonoBehaviour
    {
        TacticMapCamera TacticCamera => _flow.Camera;

        #region Fields

        [SerializeField]
        private NodeSelector _nodeSelector;
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private CharacterParty _party;
        [SerializeField]
        private CharacterInstanceReference _selected;
        /// <summary>
        /// _includeAssist, _excludeUnselectable and _includeCorps are the filters applied in
        /// CanSelect.
        /// </summary>
        [SerializeField]
        private bool _includeAssist = true;
        [SerializeField]
        private bool _excludeUnselectable = true;
        [SerializeField]
        private InputActionValueRef _navigateAction;
        [SerializeField]
        private bool _includeCorps = false;
        #endregion

        private Action<InputAction> _onNavigateCallback;
        private Action<InputAction> OnNavigateCallback
        {
            get
            {
                // Cached so unregistering in OnDisable passes the same delegate instance
                // registered in OnEnable.
                return _onNavigateCallback ?? (_onNavigateCallback = (InputAction action) => OnNavigate(action));
            }
        }

        private void OnEnable()
        {
            Register(true);
        }

        private void OnDisable()
        {
            Register(false);
        }
        private void Register(bool toggle)
        {
            _navigateAction.SafeRegisterPerform(OnNavigateCallback, toggle);
        }

        private void OnNavigate(InputAction action)
        {
            var instances = _party.AllInstances;
            // An empty or missing party, or an unreadable value, ignores the input, so later code
            // can rely on a count of at least one.
            if (instances.IsNullOrEmpty() || !action.SafeTryReadValue(out float value))
            {
                return;
            }

            bool forward = value > 0;
            int direction = forward ? 1 : -1;

            // With no starting index, forward searches from the last index so the first step wraps
            // to index 0, and backward searches from index 0 so it wraps to the last. The search
            // never checks its own start index when the party has more than one member, so that
            // last or first instance is tried separately as a fallback.
            if (!TryGetSelectedIndex(instances, out int index))
            {
                if (forward)
                {
                    if (TryGetNextValidCharacter(instances, instances.SafeCount() - 1, 1, out CharacterInstance next)
                        || CanSelect(next = instances.SafeGet(instances.SafeCount() - 1)))
                    {
                        SelectCharacter(next);
                    }
                }
                else
                {
                    if (TryGetNextValidCharacter(instances, 0, -1, out CharacterInstance next)
                        || CanSelect(next = instances.SafeGet(0)))
                    {
                        SelectCharacter(next);
                    }
                }
            }
            else
            {
                if (TryGetNextValidCharacter(instances, index, direction, out CharacterInstance next))
                {
                    SelectCharacter(next);
                }
            }
        }
        /// <summary>
        /// The selected reference wins when it is in the list. Otherwise this returns the index of
        /// the party member standing on the selector's target node, or false.
        /// </summary>
        private bool TryGetSelectedIndex(List<CharacterInstance> instances, out int index)
        {
            CharacterInstance selected = _selected.SafeGetObject();
            if (selected != null)
            {
                index = instances.IndexOf(selected);
                if (index >= 0)
                {
                    return true;
                }
            }

            Node node = _nodeSelector.GetTargetNode(out bool _);
            if (TryGetCharacter(instances, node, out _, out index))
            {
                return true;
            }

            return false;
        }
        private bool TryGetCharacter(List<CharacterInstance> instances, Node node, out CharacterInstance character, out int index)
        {
            if (node == null)
            {
                character = null;
                index = -1;
                return false;
            }

            for (index = 0; index < instances.Count; index++)
            {
                character = instances[index];
                if (character.CurrentNode == node)
                {
                    return true;
                }
            }
            character = null;
            return false;
        }

        /// <summary>
        /// Checks up to count - 1 neighbours in the given direction, wrapping with PositiveModulo,
        /// and returns whether the last one examined can be selected. Example: count 4, index 1,
        /// direction 1 checks 2, 3 and 0, then stops when step reaches 4. With count 1 the single
        /// member is checked. Any non-positive direction is treated as -1.
        /// </summary>
        private bool TryGetNextValidCharacter(List<CharacterInstance> instances, int index, int direction, out CharacterInstance character)
        {
            int count = instances.SafeCount();

            direction = direction > 0 ? 1 : -1;
            int step = direction;
            do
            {
                int next = (index + step).PositiveModulo(count);
                character = instances.SafeGet(next);
                step += direction;
            } while (Math.Abs(step) < count && !CanSelect(character));

            return CanSelect(character);
        }

        private void SelectCharacter(CharacterInstance character)
        {
            _selected.SafeSetObject(character);
            // Characters without a current node are selected but not focused.
            if (character.Safe()?.CurrentNode is not Node node)
            {
                return;
            }

            _nodeSelector.FocusOn(node);
            TacticCamera.Focus(node.ElevatedPosition, clamp: true);
        }
        /// <summary>
        /// Dead units pass only when corpses are included and the unit is a corpse. Assists are
        /// rejected unless included. Unselectable units are rejected while _excludeUnselectable is
        /// set.
        /// </summary>
        private bool CanSelect(CharacterInstance unit)
        {
            if (unit.IsNull())
            {
                return false;
            }
            if (!unit.Alive)
            {
                if (!_includeCorps || !unit.IsCorpse())
                {
                    return false;
                }
            }
            if (!_includeAssist && _party.IsAssist(unit))
            {
                return false;
            }
            if (_excludeUnselectable && !_party.IsSelectable(unit))
            {
                return false;
            }
            return true;
        }
    }
}
