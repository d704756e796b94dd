/*
 * Runs the per-frame loop shared by the tactic map controllers. It tracks the selected character
 * and asks the node selector for the hovered node. On frames where that node changed, it lets the
 * subclass redraw, refreshes interaction, nodes of interest and enemy-hover audio, and enables
 * submit only when something can be clicked. On frames where the target is unchanged, a submit
 * becomes the subclass action, a character selection or an interaction, tried in that order, and a
 * cancel becomes a right click. Subclasses supply UpdateController(Node), CanClick and
 * PerformAction.
 */
using System;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.IMGUI;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [SafeInitializeOnLoad]
    internal abstract class BaseTacticMapController : StateController
    {
        #region Fields

        [Header("Character Selection")]

        [SerializeField]
        protected CharacterInstanceReference _selectedCharacterInstance;
        [SerializeField]
        protected CharacterInstanceList _selectableCharacters;
        [SerializeField]
        private bool _allowCharacterSelectOnClick;

        [Space]
        [Header("View")]

        [SerializeField]
        protected TilemapGraph _tilemapGraph;
        [SerializeField]
        protected TacticMapView _view;
        [SerializeField]
        protected NodeSelector _nodeSelector;
        [SerializeField]
        private NodeListValue _nodesOfInterest;
        [SerializeField]
        protected TacticMapCamera _camera;
        [SerializeField]
        protected InteractController _interaction;
        [SerializeField]
        private InputActionValueRef _submitAction;
        [SerializeField]
        private InputActionValueRef _cancelAction;
        [SerializeField]
        private InputActionValueRef _forceNewTurnAction;

        [Space]
        [Header("Audio")]

        [SerializeField]
        private AudioPlayer _audioPlayer;
        [SerializeField]
        private AudioEvent _onClickAudio;
        [SerializeField]
        private AudioEvent _onRightClickAudio;
        [SerializeField]
        private AudioEvent _onHoverUnitsAudio;

        #endregion
        #region Data

        /// <summary>
        /// Static, so every controller instance shares it. Deactivate sets it to null, so the next
        /// controller to update sees any selected unit as a change and runs OnUnitChanged.
        /// </summary>
        protected static CharacterInstance _latestSelectedUnit;

        /// <summary>
        /// Target and its coordinates as of the last frame that counted as changed. GetTarget
        /// compares against both, so the same node reporting new coordinates still counts as a new
        /// target.
        /// </summary>
        protected Node _latestTarget;

        protected Vector3Int _latestTargetCoordinate;

        /// <summary>
        /// Enemies found on hovered nodes when the target last changed, compared so the hover sound
        /// plays only when that set changes. It is created lazily through PreviousHoveredEnemies.
        /// </summary>
        private List<CharacterInstance> _previousHoveredEnemies;

        #endregion
        #region Accessors

        protected CharacterInstance SelectedCharacterInstance => _selectedCharacterInstance.Object;

        protected TacticMapGraph TacticMap => _tilemapGraph?.Graph;

        private List<CharacterInstance> PreviousHoveredEnemies => _previousHoveredEnemies ?? (_previousHoveredEnemies = new List<CharacterInstance>(10));

        #endregion
        #region Unity Methods

        [NonSerialized]
        private InputAction _registeredSubmit;
        [NonSerialized]
        private InputAction _registeredCancel;

        private Action<InputAction> _onInputActionCallback;
        /// <summary>
        /// Cached so every register and unregister call passes the same delegate instance and no
        /// delegate is allocated per call.
        /// </summary>
        private Action<InputAction> OnInputActionCallback
        {
            get
            {
                return _onInputActionCallback ?? (_onInputActionCallback = OnInputAction);
            }
        }

        private void OnInputAction(InputAction action)
        {
        }

        /// <summary>
        /// Submit is registered off here whatever toggle is. UpdateController turns it on only on
        /// frames where the target offers an action, and the node selector gets the submit action
        /// only while toggle is true.
        /// </summary>
        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);

            _nodeSelector.Safe()?.SetSubmitInputAction(toggle ? _submitAction.SafeGetOrDefault() : null);

            _submitAction.SafeRegisterPerform(ref _registeredSubmit, OnInputActionCallback, false);
            _cancelAction.SafeRegisterPerform(ref _registeredCancel, OnInputActionCallback, toggle);
            _forceNewTurnAction.SafeRegisterPerform(OnInputActionCallback, toggle);
        }

        protected override void Activate()
        {
            _interaction.Safe()?.TryActivate();
            _view.Clear();
        }

        protected override void Deactivate()
        {
            // Clears path modifiers, selector, view and cached targets, including the shared
            // static unit, so the next controller starts from a blank map state.
            TacticMap.ClearPathModifiers();
            _nodeSelector.Hide();

            _latestTarget = null;
            _latestTargetCoordinate = default;
            _latestSelectedUnit = null;
            _view.ClearAll();
        }

        protected override void CleanUp()
        {
        }

        protected virtual void BeforeUpdate()
        {
        }

        protected override void UpdateController()
        {
            // Runs before the validity check, so a selection change is handled even on frames that
            // return early.
            if (SelectedCharacterInstance != _latestSelectedUnit)
            {
                _latestSelectedUnit = SelectedCharacterInstance;
                OnUnitChanged();
            }

            CharacterInstance unit = SelectedCharacterInstance;
            // && binds tighter than ||. The frame is skipped when the graph is not ready, or when
            // this controller needs a selection and the unit is missing, dead or not in the
            // selectable list. Submit is switched off so no click is accepted.
            if (!_tilemapGraph.Initialized || RequireSelectedInstance && (unit.IsNull() || !unit.Alive || !_selectableCharacters.Contains(SelectedCharacterInstance)))
            {
                _submitAction.SafeRegisterPerform(ref _registeredSubmit, OnInputActionCallback, false);
                return;
            }

            // Both scopes are disposed at the end of the block, including on the early return
            // after PerformOrCancel.
            using (_view.DamagePreview.BlockScope())
            using (TacticMap.LockCallUpdates())
            {
                BeforeUpdate();
                Node target = GetTarget(out bool changed);

                CameraAndDebug();
                // Clicks are resolved only on frames where the target is unchanged, so a click
                // acts on the node whose state the previous frame already set up.
                if (!changed)
                {
                    PerformOrCancel(target);
                    return;
                }
                _latestTarget = target;
                _latestTargetCoordinate = target?.Coordinates ?? default;

                UpdateController(target);
                bool interacted = TryInteract(target);
                SetupNodesOfInterest();
                _nodeSelector.AfterTarget();
                FeedbackHoveredTargets(target);

                // Mirrors the three branches PerformOrCancel tries, so submit is live exactly when
                // one of them could succeed on this target.
                bool newSubmitState = interacted || CanClick(target) || CanSelectCharacter(target, out CharacterInstance _);
                _submitAction.SafeRegisterPerform(ref _registeredSubmit, OnInputActionCallback, newSubmitState);
            }
        }
        /// <summary>
        /// Runs the whole per-frame logic on demand, including the early-return checks.
        /// </summary>
        internal void ForceUpdateController()
        {
            UpdateController();
        }
        internal void SetExtendGraph(ExtendGraphContext extend)
        {
            _nodeSelector.SetExtendGraph(extend);
        }

        #endregion
        #region Virtual Methods

        /// <summary>
        /// Subclasses return false to keep updating with no selected character.
        /// </summary>
        protected virtual bool RequireSelectedInstance => true;

        public abstract void UpdateController(Node target);
        protected abstract bool CanClick(Node target);
        protected abstract void PerformAction(Node target);

        /// <summary>
        /// Subclasses add nodes to the pooled list. The interaction controller appends its own
        /// nodes after this call.
        /// </summary>
        protected virtual void FillNodesOfInterest(List<Node> nodes)
        {
        }

        protected virtual void RightClick()
        {
            _audioPlayer.Play(_onRightClickAudio);
        }

        /// <summary>
        /// Skipped when no list is bound. The shared value is replaced through
        /// ReplaceIfNotIdentical with the combined subclass and interaction nodes.
        /// </summary>
        private void SetupNodesOfInterest()
        {
            if (_nodesOfInterest.IsNull())
            {
                return;
            }

            using (PoolableList<Node>.Pool(out List<Node> nodesOfInterest))
            {
                FillNodesOfInterest(nodesOfInterest);
                _interaction.Safe()?.FillNodesOfInterest(nodesOfInterest);

                _nodesOfInterest.ReplaceIfNotIdentical(nodesOfInterest);
            }
        }

        #endregion
        #region Target Behavior

        /// <summary>
        /// The changed flag from the node selector is overwritten. A target counts as changed when
        /// it is a different node, or the same node whose coordinates differ from the stored ones.
        /// Example: hovering node A on two frames with unchanged coordinates gives false on the
        /// second frame.
        /// </summary>
        private Node GetTarget(out bool changed)
        {
            _nodeSelector.SetCurrentUnit(SelectedCharacterInstance);
            Node target = _nodeSelector.GetTargetNode(out changed);

            changed = target != _latestTarget || target != null && target.Coordinates != _latestTargetCoordinate;

            if (AlwaysUpdate())
            {
                changed = true;
            }

            return target;
        }

        protected bool AlwaysUpdate()
        {
            return false;
        }

        #endregion
        #region Perform Action

        /// <summary>
        /// On a submit, the first valid option among subclass action, character selection and
        /// interaction plays the click sound and notifies the selector. If submit was not
        /// triggered, or nothing was valid, a cancel trigger becomes RightClick.
        /// </summary>
        private void PerformOrCancel(Node target)
        {
            if (Click(target))
            {
                bool isValidAction;
                if (isValidAction = CanClick(target))
                {
                    PerformAction(target);
                }
                else
                {
                    if (isValidAction = CanSelectCharacter(target, out CharacterInstance unit))
                    {
                        SelectCharacter(target, unit);
                    }
                    else
                    {
                        if (isValidAction = CanInteract(target))
                        {
                            PerformInteraction(target);
                        }
                    }
                }

                if (isValidAction)
                {
                    _audioPlayer.Play(_onClickAudio);
                    Debug.Log($"<color=red>{name}</color> Perform Click on <color=yellow>{target}</color>", this);
                    _nodeSelector.Click(target);
                    return;
                }
            }

            if (_cancelAction.SafeIsTriggerred())
            {
                RightClick();
            }
        }
        /// <summary>
        /// A null target never counts as a click, so the click branches always receive a node.
        /// </summary>
        private bool Click(Node target)
        {
            if (target == null)
            {
                return false;
            }
            return _submitAction.SafeIsTriggerred();
        }

        #endregion
        #region Interaction

        /// <summary>
        /// Returns whether the interaction controller accepts the target. When it does, the
        /// selection is validated and the controller updated before Clear runs.
        /// </summary>
        private bool TryInteract(Node target)
        {
            bool canInteract = CanInteract(target);
            if (canInteract)
            {
                _interaction.TryValidateSelection(target, out _);
                _interaction.UpdateController(target);
            }

            if (_interaction.IsNotNull())
            {
                _interaction.Clear();
            }
            return canInteract;
        }
        private bool CanInteract(Node target)
        {
            if (_interaction.IsNull())
            {
                return false;
            }

            return _interaction.CanClick(target);
        }
        private void PerformInteraction(Node target)
        {
            _interaction.PerformAction(target);
        }

        #endregion
        #region Character Selection

        /// <summary>
        /// True only when click-selection is enabled, a character stands on the node, it is in the
        /// selectable list and it is not already selected. unit may be set even when this returns
        /// false.
        /// </summary>
        private bool CanSelectCharacter(Node target, out CharacterInstance unit)
        {
            unit = null;
            CharacterInstance selected = _selectedCharacterInstance.SafeGetObject();
            return _allowCharacterSelectOnClick && _tilemapGraph.Graph.TryFindCharacterOnNode(target, out unit) && _selectableCharacters.Contains(unit) && selected != unit;
        }
        private void SelectCharacter(Node target, CharacterInstance unit)
        {
            _selectedCharacterInstance.SafeSetObject(unit);
        }

        #endregion
        #region Misc

        private void CameraAndDebug()
        {
            // The force-new-turn shortcut works only while the admin debug flag is on. It starts a
            // NewTurn coroutine for every selectable character. The camera update runs on every
            // processed frame regardless.
            if (_forceNewTurnAction.SafeIsTriggerred() && BaseAdminInterface.ActiveDebug)
            {
                AdminForceNewTurnOnPlayerCharacter();
            }
            _camera.PlayerControllerUpdate();
        }
        private void AdminForceNewTurnOnPlayerCharacter()
        {
            _selectableCharacters.GetValue.ForEach(c => CoroutineHelper.StartCoroutine(c.NewTurn()));
        }

        /// <summary>
        /// Makes the next frame treat the current target as changed.
        /// </summary>
        protected void ResetLatestTarget()
        {
            _latestTarget = null;
            _latestTargetCoordinate = default;
        }

        /// <summary>
        /// The hovered node and every node of interest are scanned, without duplicates, for enemy
        /// characters. The sound plays only when at least one enemy is found and the set is not
        /// identical to last time. Example: hovering enemy A, then an empty tile, then A again
        /// plays twice, because the empty tile resets the stored set.
        /// </summary>
        private void FeedbackHoveredTargets(Node target)
        {
            bool play = false;
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> enemies))
            {
                nodes.AddNotNullNoDuplicate(target);
                nodes.AddRangeNotNullNoDuplicate(_nodesOfInterest?.GetValue);
                foreach (Node node in nodes)
                {
                    if (TacticMap.TryFindCharacterOnNode(node, out var character))
                    {
                        if (character.IsEnemy())
                        {
                            play = true;
                            enemies.AddNotNullNoDuplicate(character);
                        }
                    }
                }

                if (enemies.Identical(PreviousHoveredEnemies))
                {
                    play = false;
                }

                PreviousHoveredEnemies.Synchronize(enemies);
            }

            if (play)
            {
                _audioPlayer.Play(_onHoverUnitsAudio);
            }
        }

        /// <summary>
        /// Points the selector at the new unit, clears nodes of interest and resets the cached
        /// target. The next GetTarget then reports a change and the view is rebuilt for the new
        /// unit.
        /// </summary>
        private void OnUnitChanged()
        {
            _nodeSelector.SetCurrentUnit(SelectedCharacterInstance);

            if (_nodesOfInterest.IsNotNull())
                _nodesOfInterest.Clear();

            _nodeSelector.Hide();
            _nodeSelector.AfterTarget();
            ResetLatestTarget();
        }

        #endregion
    }
}
