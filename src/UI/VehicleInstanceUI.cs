/*
 * Binds UI pieces to one vehicle on the tactic map. Each class overrides SetUp, which receives the
 * vehicle or null and pushes armor, fuel, name, occupant, statuses, enter and exit checks, path
 * fuel cost, hover state or screen position into serialized targets, texts and rects. Most views
 * treat a null vehicle as a reset and write a neutral value for it. Views that depend on other
 * live data subscribe with cached callbacks and re-run SetUp with the inherited Current when that
 * data changes. That data is the selected character, the current path, the hovered node or the
 * popup trigger. The positioning views also follow the camera every LateUpdate while they are
 * enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.Localization;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class ArmorbarTextView : VehicleInstanceUiElement
    {
        /// <summary>
        /// Placeholders must match the ArmorId and ArmorMaxId keys added in SetUp; with 30 current
        /// and 50 max armor the default format is filled with 30 and 50.
        /// </summary>
        [SerializeField] private string _format = "{Armor}/{ArmorMax}";
        [SerializeField] private Characteristic _armor;
        [SerializeField] private RentetorText _text;

        private const string ArmorId = "Armor";
        private const string ArmorMaxId = "ArmorMax";

        protected override void SetUp(VehicleInstance instance)
        {
            if (instance == null)
            {
                _text.SafeSetLink();
                return;
            }

            // The pooled dictionary is disposed at the end of the block, so it only lives for the
            // formatting call.
            using (PoolableDictionary<string, int> values = PoolableDictionary<string, int>.Pool())
            {
                values.Dictionary.Add(ArmorId, instance.CurrentArmor);
                values.Dictionary.Add(ArmorMaxId, instance.MaxArmor);

                _text.SafeSetLink(_format.LFormatSmart(values.Dictionary), _armor);
            }
        }
    }

    internal class ArmorbarView : VehicleInstanceUiElement
    {
        [SerializeField] private RectTransform _ratioBar;

        protected override void SetUp(VehicleInstance instance)
        {
            if (instance == null)
            {
                // Without a vehicle the bar is shown full rather than empty.
                _ratioBar.anchorMax = new Vector2(1f, 1f);
                return;
            }

            // Casting both sides to float avoids integer division: 30 of 50 armor gives 0.6,
            // moving the bar's right anchor to 60 percent of its parent, where int division would
            // give 0.
            float ratio = (float)instance.CurrentArmor / (float)instance.MaxArmor;
            _ratioBar.anchorMax = new Vector2(ratio, 1f);
        }
    }

    internal class ArmorView : VehicleInstanceUiElement
    {
        [SerializeField] private IntTarget _currentArmor, _maxArmor;

        protected override void SetUp(VehicleInstance instance)
        {
            if (instance == null)
            {
                // Both targets reset to 0 so no numbers from a previous vehicle remain.
                _currentArmor.SafeSetValue(0);
                _maxArmor.SafeSetValue(0);
                return;
            }

            _currentArmor.SafeSetValue(instance.CurrentArmor);
            _maxArmor.SafeSetValue(instance.MaxArmor);
        }
    }

    internal class CharacterCanEnterVehicleView : VehicleInstanceUiElement
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private Flow.CanEnterVehicle _canEnterVehicle;
        [SerializeField] private BoolTarget _canEnterTarget;

        private Action _onCharacterChangeCallback;
        private Action _onCharacterUpdateCallback;
        /// <summary>
        /// The character whose update callback is currently subscribed, kept so the callback can be
        /// removed from it when the selection changes or the view unregisters.
        /// </summary>
        private CharacterInstance _registeredCharacter;

        /// <summary>
        /// Cached so the same delegate instance is passed on both subscribe and unsubscribe.
        /// </summary>
        private Action OnCharacterChangeCallback
            => _onCharacterChangeCallback ??= () => { OnCharacterChange(); };

        private Action OnCharacterUpdateCallback
            => _onCharacterUpdateCallback ??= () => { OnCharacterUpdate(); };

        protected override void SetUp(VehicleInstance instance)
        {
            // Unsubscribing first and resubscribing only when a vehicle is present keeps SetUp
            // repeatable: calling it again, as OnCharacterUpdate does, does not stack listeners,
            // and a null vehicle leaves the view listening to nothing.
            Register(false);
            Register(instance != null);

            CharacterInstance character = _selectedCharacter.SafeGetObject();
            // The check runs even when the character or the vehicle is null; both are handed to
            // IsValidVehicle as they are.
            bool canEnter = _canEnterVehicle.IsValidVehicle(character, instance);
            _canEnterTarget.SafeSetValue(canEnter);
        }

        private void Register(bool toggle)
        {
            _selectedCharacter.Listen(this, OnCharacterChangeCallback, toggle);
            RegisterCharacter(toggle);
        }

        private void RegisterCharacter(bool toggle)
        {
            // The existing subscription is dropped first, so only one character holds the update
            // callback at a time.
            if (_registeredCharacter)
            {
                _registeredCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, false);
                _registeredCharacter = null;
            }

            if (!toggle)
                return;

            // The selection is re-read here rather than passed in, so the subscription follows
            // whichever character is selected at call time.
            CharacterInstance newCharacter = _selectedCharacter.SafeGetObject();
            if (newCharacter == null)
                return;

            newCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, toggle);
            _registeredCharacter = newCharacter;
        }

        private void OnCharacterChange()
        {
            // On a selection change the update subscription moves to the new character before the
            // refresh, so later updates of that character are heard.
            RegisterCharacter(toggle: true);
            OnCharacterUpdate();
        }

        private void OnCharacterUpdate()
        {
            SetUp(Current);
        }
    }

    internal class CharacterCanExitVehicleView : VehicleInstanceUiElement
    {
        [SerializeField] private NodeRangeUIPooler _pooler;
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private Flow.CanExitVehicle _canExitVehicle;
        [SerializeField] private BoolTarget _canExitTarget;

        private Action _onCharacterChangeCallback;
        private Action _onCharacterUpdateCallback;
        private CharacterInstance _registeredCharacter;
        /// <summary>
        /// Ranges handed to the marker UIs in the current pass; they are released in Clear before
        /// the next pass.
        /// </summary>
        private List<NodeRange> _usedRanges;

        private Action OnCharacterChangeCallback
            => _onCharacterChangeCallback ??= () => { OnCharacterChange(); };

        private Action OnCharacterUpdateCallback
            => _onCharacterUpdateCallback ??= () => { OnCharacterUpdate(); };

        private List<NodeRange> UsedRanges
            => _usedRanges ??= new List<NodeRange>();

        protected override void SetUp(VehicleInstance instance)
        {
            Register(false);
            // Same unsubscribe-then-resubscribe pattern as the enter view, so repeated SetUp calls
            // do not stack listeners.
            Register(instance.IsNotNull());

            CharacterInstance character = _selectedCharacter.SafeGetObject();

            // Markers and ranges from the previous pass are cleared before any early return, so
            // they vanish even when exit is no longer possible.
            Clear();

            // Exit is only evaluated when the selected character sits in this very vehicle;
            // otherwise the target is false and no markers are shown.
            if (character.IsNull() || character.Vehicle.IsNull() || character.Vehicle != instance)
            {
                _canExitTarget.SafeSetValue(false);
                return;
            }

            // The node list is borrowed from a pool and returned at the end of the block; each
            // per-node range holds the node it needs.
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            {
                bool canExit = _canExitVehicle.TryGetValidNodes(character, nodes);
                _canExitTarget.SafeSetValue(canExit);

                // One pooled marker UI is placed per node that TryGetValidNodes filled in; an
                // empty list shows none.
                foreach (Node node in nodes)
                    SetNode(_pooler.Get(), node);
            }
        }

        private void Clear()
        {
            _pooler.Clear();
            UsedRanges.FreeAndClear();
        }

        /// <summary>
        /// Wraps a single node in its own NodeRange so NodeRangeUI can show it, and records the
        /// range so Clear can free it.
        /// </summary>
        private void SetNode(NodeRangeUI ui, Node node)
        {
            NodeRange range = NodeRange.Get();
            range.Add(node);

            UsedRanges.Add(range);
            ui.SetInstance(range);
        }

        private void Register(bool toggle)
        {
            _selectedCharacter.Listen(this, OnCharacterChangeCallback, toggle);
            RegisterCharacter(toggle);
        }

        private void RegisterCharacter(bool toggle)
        {
            if (_registeredCharacter)
            {
                _registeredCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, false);
                _registeredCharacter = null;
            }

            if (!toggle)
                return;

            CharacterInstance newCharacter = _selectedCharacter.SafeGetObject();
            if (newCharacter == null)
                return;

            newCharacter.RegisterUpdateCallback(OnCharacterUpdateCallback, toggle);
            _registeredCharacter = newCharacter;
        }

        private void OnCharacterChange()
        {
            RegisterCharacter(toggle: true);
            OnCharacterUpdate();
        }

        private void OnCharacterUpdate()
        {
            SetUp(Current);
        }

        /// <summary>
        /// Concrete serializable pooler for the exit-node marker UIs, so the serialized _pooler
        /// field can hold it with its initial count.
        /// </summary>
        [Serializable]
        private class NodeRangeUIPooler : BehaviourPooler<NodeRangeUI>
        {
            public NodeRangeUIPooler(int initialCount) : base(initialCount)
            {
            }
        }
    }

    internal class FuelTextView : VehicleInstanceUiElement
    {
        [SerializeField] private string _formatString = "{Fuel}/{FuelMax}";
        [SerializeField] private Characteristic _fuel;
        [SerializeField] private RentetorText _text;

        private const string FuelId = "Fuel";
        private const string FuelMaxId = "FuelMax";

        protected override void SetUp(VehicleInstance instance)
        {
            if (instance == null)
            {
                _text.SafeSetLink();
                return;
            }

            using (PoolableDictionary<string, int> values = PoolableDictionary<string, int>.Pool())
            {
                values.Dictionary.Add(FuelId, instance.CurrentFuel);
                // The maximum is the vehicle's value for the _fuel characteristic; with 12 current
                // and 40 max the default format is filled with 12 and 40.
                values.Dictionary.Add(FuelMaxId, instance.GetValue(_fuel));

                _text.SafeSetLink(_formatString.LFormatSmart(values.Dictionary), _fuel);
            }
        }
    }

    internal class FuelView : VehicleInstanceUiElement
    {
        [SerializeField] private Characteristic _fuel;
        [SerializeField] private IntTarget _currentFuel, _maxFuel;

        protected override void SetUp(VehicleInstance instance)
        {
            if (instance == null)
            {
                _currentFuel.SafeSetValue(0);
                _maxFuel.SafeSetValue(0);
                return;
            }

            _currentFuel.SafeSetValue(instance.CurrentFuel);
            // Max fuel uses the same characteristic lookup as FuelTextView, so both views show the
            // same maximum.
            _maxFuel.SafeSetValue(instance.GetValue(_fuel));
        }
    }

    internal class PathFuelCostVehicleView : VehicleInstanceUiElement
    {
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private PathContextReference _currentPath;
        [SerializeField] private Characteristic _fuel;
        [SerializeField] private string _format = "-{FuelCost}";
        [SerializeField] private ViewOffsetTable _additionalOffset;

        [SerializeField] private RectTransform _target;
        [SerializeField] private RentetorText _cost;
        [SerializeField] private BoolTarget _canPath;

        private Action _onPathChangeCallback;

        private Action OnPathChangeCallback => _onPathChangeCallback ??= () => { OnPathChange(); };

        private const string FuelCostId = "FuelCost";

        /// <summary>
        /// Node the label was last placed over; LateUpdate reuses it to keep the label following
        /// the camera between path changes.
        /// </summary>
        private Node _lastNode;

        protected override void SetUp(VehicleInstance instance)
        {
            // The path listener is always dropped first and only restored once an occupant exists,
            // so a vehicle without a driver stops reacting to path changes.
            Register(false);

            if (instance.IsNull() || instance.Occupant.IsNull())
            {
                _canPath.SafeSetValue(false);
                // Disabling the component also stops LateUpdate from moving a hidden label.
                enabled = false;
                return;
            }

            Register(toggle: true);

            // The path is looked up for the occupant and then rejected unless its owner is in a
            // vehicle, in this vehicle, and able to walk it.
            PathContext path = _currentPath.SafeGetPath(instance.Occupant);
            if (path == null || path.Owner == null || !path.Owner.IsInVehicle() || path.Owner.Vehicle != instance ||
                !path.Owner.CanWalk(path))
            {
                _canPath.SafeSetValue(false);
                enabled = false;
                return;
            }

            int fuelCost = instance.GetFuelConsumption(path);
            // Only a positive cost counts as a pathable move; a cost of 0 or less hides the label
            // and disables the view.
            bool canPath = fuelCost > 0;
            _canPath.SafeSetValue(canPath);
            enabled = canPath;

            if (!canPath)
                return;

            // With a cost of 3 and the default format the label reads -3.
            using (PoolableDictionary<string, int> values = PoolableDictionary<string, int>.Pool())
            {
                values.Dictionary.Add(FuelCostId, fuelCost);
                _cost.SafeSetLink(_format.LFormatSmart(values.Dictionary), _fuel);
            }

            // The label is anchored at the path's target node, not at the vehicle.
            UpdatePosition(instance, path.Target);
        }

        private void LateUpdate()
        {
            UpdatePosition(Current, _lastNode);
        }

        private void OnDestroy()
        {
            // Removes the path listener so a destroyed view is not called back.
            Register(false);
        }

        private void Register(bool toggle)
        {
            _currentPath.Listen(this, OnPathChangeCallback, toggle);
        }

        private void OnPathChange()
        {
            SetUp(Current);
        }

        /// <summary>
        /// The world point plus _offset is turned into viewport coordinates, where the visible
        /// screen spans 0 to 1 on x and y. That point is used as both anchors, pinning the rect to
        /// that fraction of its parent, so a point at screen centre gives (0.5, 0.5). Only x and y
        /// reach the anchors, and zeroing anchoredPosition3D removes any leftover offset.
        /// </summary>
        private void UpdatePosition(VehicleInstance instance, Node node)
        {
            _lastNode = node;
            Vector3 offset = _additionalOffset.GetWorldPosition(instance, node);
            Vector3 position = CameraUtility.main.WorldToViewportPoint(offset + _offset);

            _target.anchorMin = position;
            _target.anchorMax = position;
            _target.anchoredPosition3D = Vector3.zero;
        }

        /// <summary>
        /// Copies the rect's anchored position into _offset; SetCurrentOffset writes it back.
        /// </summary>
        private void GetCurrentOffset()
        {
            _offset = _target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            _target.anchoredPosition3D = _offset;
        }
    }

    internal class ShowUIVehicleInstanceView : VehicleInstanceUiElement
    {
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private BoolTarget _isHover;

        private Action _onUpdateCallback;

        private Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;

        /// <summary>
        /// Besides the base registration, listens to the hovered node and the attack preview so the
        /// flag is recomputed whenever either changes.
        /// </summary>
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            _hoveredNode.Register(this, OnUpdateCallback, toggle);
            _attackPreview.Register(this, OnUpdateCallback, toggle);
        }

        protected override void SetUp(VehicleInstance instance)
        {
            OnUpdate();
        }

        private void OnUpdate()
        {
            VehicleInstance target = Current;
            // Shown only for a living vehicle that is hovered or is the attack preview's target; a
            // null or dead vehicle gives false.
            bool isShow = target != null && target.Alive && (IsHovered(target) || _attackPreview.IsTarget(target));
            _isHover.SafeSetValueIfChange(isShow);
        }

        private bool IsHovered(VehicleInstance instance)
        {
            // A missing hovered-node reference or an empty one means not hovered.
            if (!_hoveredNode || _hoveredNode.Object == null)
                return false;

            // A vehicle counts as hovered when the hovered node equals the node it currently
            // stands on.
            return _hoveredNode.Object == instance.CurrentNode;
        }
    }

    internal class VehicleInstanceIsNotNullView : VehicleInstanceUiElement
    {
        [SerializeField] private BoolTarget _isNotNull;

        protected override void SetUp(VehicleInstance instance)
        {
            _isNotNull.SafeSetValue(instance.IsNotNull());
        }
    }

    internal class VehicleInstanceSheetView : VehicleInstanceUiElement
    {
        [SerializeField] private VehicleSheetUI _sheetUI;

        protected override void SetUp(VehicleInstance instance)
        {
            VehicleSheet sheet = instance?.Sheet;
            _sheetUI.SetInstance(sheet);
        }
    }

    internal class VehicleIsOccupiedView : VehicleInstanceUiElement
    {
        [SerializeField] private BoolTarget _canEnterTarget;

        protected override void SetUp(VehicleInstance instance)
        {
            // A null vehicle yields false before Occupied is read.
            _canEnterTarget.SafeSetValue(instance.IsNotNull() && instance.Occupied);
        }
    }

    internal class VehicleNameView : VehicleInstanceUiElement
    {
        [SerializeField] private TMP_Text _text;

        protected override void SetUp(VehicleInstance instance)
        {
            // A missing vehicle or sheet shows an empty name.
            if (instance == null || instance.Sheet == null)
            {
                _text.SafeSetText(string.Empty);
                return;
            }

            _text.SafeSetText(instance.Sheet.DisplayName);
        }
    }

    internal class VehicleOccupantView : VehicleInstanceUiElement
    {
        [SerializeField] private CharacterInstanceUI _occupant;

        protected override void SetUp(VehicleInstance instance)
        {
            // A missing vehicle passes null on, clearing the occupant UI.
            CharacterInstance occupant = instance.IsNotNull() ? instance.Occupant : null;

            if (_occupant.IsNotNull())
                _occupant.SetInstance(occupant);
        }
    }

    internal class VehiclePopupActivationView : VehicleInstanceUiElement
    {
        [SerializeField] private PopupTrigger _trigger;

        [SerializeField] private BoolTargetGetter _isHovered;
        [SerializeField] private RectTransform _rect;
        [SerializeField] private RectTransformReference _popupRect;
        [SerializeField] private VehicleInstanceReference _popupVehicleInstance;

        /// <summary>
        /// Delay between the trigger firing and the popup vehicle reference being set or cleared.
        /// </summary>
        [SerializeField] private FloatValueRef _setReferenceDelay;

        private Action<bool> _onPopupTriggerCallback;
        private Action<bool> _onHoverCallback;

        private Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ??= OnPopupTrigger;
        private Action<bool> OnHoverCallback => _onHoverCallback ??= OnHover;

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            _isHovered.Register(this, OnHoverCallback, toggle);
            _trigger.Listen(OnPopupTriggerCallback, toggle);

            // Both on register and on unregister a clearing pass is queued first, then on register
            // the current hover state is applied at once instead of waiting for the next change, and
            // on unregister the hovered rect is released.
            OnPopupTrigger(toggle: false);
            if (toggle)
                OnHover(_isHovered.SafeGetValue());
            else
                OnHover(false);
        }

        /// <summary>
        /// Nothing depends on the vehicle here; all work happens through the registrations and
        /// callbacks.
        /// </summary>
        protected override void SetUp(VehicleInstance _)
        {
        }

        private void OnHover(bool toggle)
        {
            // Registering the rect needs a current vehicle, but unregistering always goes through
            // so the rect is released.
            if (toggle && Current == null)
                return;

            _popupRect.RegisterObject(_rect, toggle);
        }

        private void OnPopupTrigger(bool toggle)
        {
            // Without a current vehicle no coroutine starts.
            if (Current == null)
                return;

            // Stopping any pending routine first makes rapid triggers collapse: only the last
            // toggle is applied once its delay has passed.
            _routine.SafeStopIfRunning();
            _routine = Helpers.Coroutines.CoroutineHelper.StartCoroutine(WaitAndSet(toggle));
        }

        private Helpers.Coroutines.WaitForRentetorCoroutine _routine;

        private IEnumerator WaitAndSet(bool toggle)
        {
            yield return new Helpers.Coroutines.RentetorWaitForSeconds(_setReferenceDelay.SafeGetOrDefault());
            // Current is read after the delay, so the vehicle shown at that moment is registered,
            // not the one at trigger time.
            _popupVehicleInstance.RegisterObject(Current, toggle);
        }
    }

    internal class VehicleStatusView : VehicleInstanceUiElement
    {
        [SerializeField] private StatusListController _controller;
        [SerializeField] private List<StatusList> _validStatuses;

        protected override void SetUp(VehicleInstance vehicle)
        {
            // A missing vehicle passes a null unit, which adds no statuses.
            CharacterInstance unit = vehicle.IsNotNull() ? vehicle.Occupant : null;

            using (PoolStatusesToDisplay(unit, out var statuses))
                _controller.OverrideItems(statuses);
        }

        /// <summary>
        /// Returns the pool handle for the caller to dispose; statuses are only filled for a living
        /// occupant standing on a node, otherwise nothing is added before filtering.
        /// </summary>
        private PoolableList<Status> PoolStatusesToDisplay(CharacterInstance unit, out List<Status> statuses)
        {
            var usedStatuses = PoolableList<Status>.Pool(out statuses);

            if (unit.IsNotNull() && unit.Alive && unit.CurrentNode != null)
                unit.FillStatuses(statuses);

            // Iterating backwards keeps indices valid while RemoveAt shifts later items.
            for (int i = statuses.Count - 1; i >= 0; i--)
            {
                if (!IsValid(statuses[i]))
                    statuses.RemoveAt(i);
            }

            return usedStatuses;
        }

        private bool IsValid(Status status)
        {
            // A missing or empty filter lets every status through.
            if (_validStatuses.IsNullOrEmpty())
                return true;

            foreach (StatusList list in _validStatuses)
            {
                // A status passes if any non-null list contains it.
                if (list.IsNotNull() && list.Contains(status))
                    return true;
            }

            return false;
        }
    }

    internal class VehicleTargetTransformView : VehicleInstanceUiElement
    {
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private RectTransform _target;
        [SerializeField] private ViewOffsetTable _additionalOffset;

        private void LateUpdate()
        {
            // Skips while there is no vehicle or no view, since there is nothing in the world to
            // follow.
            if (Current == null || Current.View == null)
                return;

            UpdatePosition(Current);
        }

        protected override void SetUp(VehicleInstance instance)
        {
            // The component is enabled only when the vehicle has a view, which also switches
            // LateUpdate on or off.
            enabled = instance != null && instance.View != null;
            if (!enabled)
                return;

            UpdatePosition(instance);
        }

        private void UpdatePosition(VehicleInstance instance)
        {
            // Same viewport anchoring as the path cost label, but placed from the vehicle itself
            // rather than from a node.
            Vector3 offset = _additionalOffset.GetWorldPosition(instance);
            Vector3 position = CameraUtility.main.WorldToViewportPoint(offset + _offset);

            _target.anchorMin = position;
            _target.anchorMax = position;
            _target.anchoredPosition3D = Vector3.zero;
        }

        private void GetCurrentOffset()
        {
            _offset = _target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            _target.anchoredPosition3D = _offset;
        }
    }

    /// <summary>
    /// Concrete selectable UI over VehicleInstance, bound to the reference type and the element
    /// base class that the views above derive from.
    /// </summary>
    internal class VehicleInstanceUI : SelectableUI<VehicleInstance, VehicleInstanceReference, VehicleInstanceUiElement>
    {
    }
}
