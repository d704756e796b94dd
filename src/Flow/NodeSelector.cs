/*
 * Moves a selector sprite over a tactic-map graph and reports which node it targets. Each call to
 * GetTargetNode first handles locking. It then turns stick or pointer input into a world position
 * and gathers the nearby nodes at one elevation. Those nodes are ordered so stacked ones can be
 * stepped through with conflict-resolution inputs. Last, it eases the selector toward the chosen
 * node and updates the elevation, stacking and target-count visuals. Modules in _modules get a
 * shared NodeSelectorContext at each stage and can change elevation. Click plays a one-shot
 * animation that fades the selector out, using a table loaded in Start and released in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Inputs;
using Rentetor.Tools.Tutorials;
using Rentetor.Tools.Tutorials.Flow;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using Values;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class NodeSelector : MonoBehaviour
    {
        [SerializeField] private TilemapGraph _tilemapGraph = null;
        [SerializeField] private CharacterAnimPlayer _selector = null;
        /// <summary>
        /// Holds the node last reported as hovered. GetTargetNode compares against it to decide
        /// hasChanged, and Click sets it to null.
        /// </summary>
        [SerializeField] private Pathfinding.NodeReference _hoveredNodeReference = null;
        [SerializeField] private FloatValueRef _moveSpeed = null;
        [SerializeField] private FloatValueRef _moveSmoothDampTime = null;
        [SerializeField] private FloatValueRef _moveSmoothDampMaxVelocity = null;
        [SerializeField] private BoolValueRef _snapCameraOnMove = new BoolValueRef(false);
        [SerializeField] private InputActionValueRef _moveSelector = null;
        [SerializeField] private InputActionValueRef _pointSelector = null;
        [SerializeField] private InputActionValueRef _conflictResolutionAxisAction = null;
        [SerializeField] private InputActionValueRef _conflictResolutionCycleButtonAction = null;
        [SerializeField] private InputActionValueRef _toggleLockSelection = null;
        /// <summary>
        /// While locked, GetTargetNode returns this value as hasChanged. True makes modules, debug
        /// text and the superposition view refresh on every locked call.
        /// </summary>
        [SerializeField] private bool _fireCallbacksOnLock = false;
        [SerializeField] private NodeSuperpositionView _superposition;
        [SerializeField] private BoolTarget _hasNodeBelowSign = null;
        [SerializeField] private BoolTarget _hasNodeAboveSign = null;
        [SerializeField] private InputActionTarget _submitView = null;
        [SerializeField] private List<NodeSelectorModule> _modules = null;

        /// <summary>
        /// Keeps values saved under the old field name. The radius is passed to FillNodesAtPosition
        /// when gathering candidates.
        /// </summary>
        [FormerlySerializedAs("_maxDistBetweenMouseAndNodeForHover")]
        [SerializeField] private float _maxDistBetweenPointerAndNodeForHover = 0.5f;
        /// <summary>
        /// Key of the click animation in the selector table. When null or empty, Click does nothing
        /// and Hide deactivates the selector instead of calling SetFallback.
        /// </summary>
        [SerializeField] private string _clickAnim = "D";

        [Header("Tutorial")]
        [SerializeField] private TutorialFactory _factory = null;
        [SerializeField] private TutorialTooltipList _tutorials = null;
        [SerializeField] private TutorialTooltipTriggerFlowPostProcessor _triggerTuto = null;
        [SerializeField] private TutorialTooltipValidateFlowPostProcessor _validateTuto = null;

        /// <summary>
        /// SmoothDamp velocity. Stick movement overwrites it with the raw move, so easing continues
        /// at that speed once the stick is released. It is zeroed when nothing is hovered.
        /// </summary>
        private Vector3 _currentMoveVelocity = Vector3.zero;
        /// <summary>
        /// Input mode flags decided in TryGetWorld; at most one of them is true after each update.
        /// </summary>
        private bool _isMoving = false;
        private bool _isPointing = false;
        /// <summary>
        /// Created on demand by HoveredNodes with capacity 10. ComputeHoveredNodes,
        /// ClearInvalidHovered and SetDebugText refill and reorder this single list in place.
        /// </summary>
        private List<Pathfinding.Node> _hoveredNodes = null;
        private string _label = "HOVERED NODE\n";

        public string DebugText { get; private set; }

        [SerializeField] private SpriteRenderer _elevation;

        [SerializeField] private IntSpriteTable _elevationSprites = null;
        [SerializeField] private GameObject _targetsRoot = null;
        [SerializeField] private IntSpriteTable _targetsSprites = null;
        [SerializeField] private SpriteRenderer _currentTargets      = null;
        [SerializeField] private SpriteRenderer _maxTargets          = null;

        /// <summary>
        /// Delegates are cached so that repeated Sort calls reuse one instance instead of creating
        /// a new one each time.
        /// </summary>
        private Comparison<Node> _comparisonClosestToPointer = null;
        private Comparison<Node> _conflictResolutionComparison = null;
        private CharacterAnimationsTable _table = null;
        private AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;

        private WaitForRentetorCoroutine _animRoutine = null;
        private NodeSelectorContext _context = null;

        /// <summary>
        /// These fields are passed by ref to SafeRegisterPerform together with an enable flag. Hide
        /// passes false for all four.
        /// </summary>
        [NonSerialized] private InputAction _registeredMove = null;
        [NonSerialized] private InputAction _registeredPoint = null;
        [NonSerialized] private InputAction _registeredConflictAxis = null;
        [NonSerialized] private InputAction _registeredConflictCycleButton = null;

        private Action<InputAction> _onInputActionCallback = null;

        /// <summary>
        /// Reads go to _selector directly; writes are ignored when _selector is missing.
        /// </summary>
        private Vector3 SelectorCurrentPosition
        {
            get => _selector.transform.position;
            set
            {
                if (_selector == null) return;
                _selector.transform.position = value;
            }
        }
        private List<Node> HoveredNodes => _hoveredNodes ??= new List<Node>(10);
        private Comparison<Node> ComparisonClosestToPointer => _comparisonClosestToPointer ??= GetClosestNodeToPointer;
        private Comparison<Node> ConflictResolutionComparison => _conflictResolutionComparison ??= ConflictResolution;
        private CharacterAnimationsTable Table => _table;
        private TacticMapCamera Camera => _tilemapGraph.Camera;
        private int CurrentIndex { get; set; } = 0;
        private TacticMapGraph Graph => _tilemapGraph.Graph;
        /// <summary>
        /// The context is built once, around the same hovered list. Its graph is reassigned at the
        /// start of every GetTargetNode.
        /// </summary>
        private NodeSelectorContext Context => _context ??= new NodeSelectorContext { graph = Graph, hoveredNodes = HoveredNodes };
        private bool Locked { get; set; } = false;
        private bool LockedTilMoved { get; set; } = false;
        private Action<InputAction> OnInputActionCallback => _onInputActionCallback ??= OnInputAction;
        /// <summary>
        /// Static latches shared by every instance and reset in Awake. Superposition turns on the
        /// first time more than one node is hovered. Cycled turns on the first time the user steps
        /// through stacked nodes.
        /// </summary>
        public static bool Superposition { get; private set; } = false;
        public static bool Cycled { get; private set; } = false;

        private void Awake()
        {
            Superposition = false;
            Cycled = false;
        }

        private void Start()
        {
            LoadTable();
        }

        private void OnDestroy()
        {
            ReleaseTable();
        }

        internal void SetCurrentUnit(CharacterInstance unit)
            => Context.selectedUnit = unit;

        internal void SetExtendGraph(ExtendGraphContext extend)
            => Context.extendGraph = extend;

        /// <summary>
        /// Returns the targeted node and whether it differs from the last reported one. While
        /// unlocked it recomputes candidates, resolves stacking, updates visuals and writes the
        /// result to _hoveredNodeReference. Only when hasChanged does it refresh the context,
        /// modules, debug text and the superposition view.
        /// </summary>
        internal Node GetTargetNode(out bool hasChanged)
        {
            Context.graph = Graph;

            Node previousNode = _hoveredNodeReference.Object;
            Node node;

            // TryLock must run on every call because it also subscribes or unsubscribes the move
            // and point inputs.
            if (!TryLock())
            {
                // Cancels any running click fade and restores full alpha before the selector is
                // reused.
                TryStopAnim();

                ComputeHoveredNodes();
                ResolveConflicts();
                SetVisualFeedback();

                // Candidates are already sorted by ResolveConflicts, so CurrentIndex picks within
                // that order. A missing entry comes back as null and is handled in
                // SetVisualFeedback.
                node = HoveredNodes.SafeGet(CurrentIndex);
                // For example, hovering node B after node A gives hasChanged true. Hovering B
                // again on the next call gives false.
                hasChanged = node != previousNode;
                _hoveredNodeReference.SetObject(node);

                // Tutorials are pushed only when the hover lands on a new, non-null node.
                if (hasChanged && node != null) PushTutorials();
            }
            else
            {
                node = _hoveredNodeReference.Object;
                hasChanged = _fireCallbacksOnLock;
            }

            if (hasChanged)
            {
                Context.hovered = node;
                Context.currentIndex = CurrentIndex;

#warning This is conveniently placed here so events are not registered when someone else needs the inputs
                // Conflict inputs are re-evaluated after ResolveConflicts so they stay off while
                // locked or when one candidate or none is hovered.
                bool conflictResolutionEnabled = ! Locked && HoveredNodes.Count > 1;
                _conflictResolutionAxisAction.SafeRegisterPerform(ref _registeredConflictAxis, OnInputActionCallback, conflictResolutionEnabled);
                _conflictResolutionCycleButtonAction.SafeRegisterPerform(ref _registeredConflictCycleButton, OnInputActionCallback, conflictResolutionEnabled);

                foreach (var module in _modules)
                {
                    module.Target(Context);
                }

                SetDebugText();
                // The view receives the previous node along with the refreshed context.
                _superposition.SetUp(Context, previousNode);
            }
            return node;
        }

        internal void AfterTarget()
        {
            foreach (var module in _modules)
            {
                module.AfterTarget(Context);
            }
        }

        /// <summary>
        /// Unsubscribes all four inputs, clears the elevation sprite and tells every module to
        /// hide.
        /// </summary>
        internal void Hide()
        {
            _moveSelector.SafeRegisterPerform(ref _registeredMove, OnInputActionCallback, false);
            _pointSelector.SafeRegisterPerform(ref _registeredPoint, OnInputActionCallback, false);
            _conflictResolutionAxisAction.SafeRegisterPerform(ref _registeredConflictAxis, OnInputActionCallback, false);
            _conflictResolutionCycleButtonAction.SafeRegisterPerform(ref _registeredConflictCycleButton, OnInputActionCallback, false);
            _elevation.sprite = null;
            
            if (! _clickAnim.IsNullOrEmpty())
            {
                _selector.SetFallback();
            }
            else
            {
                _selector.SafeSetGameobjectActive(false);
                _selector.StopTick();
            }

            foreach (var module in _modules)
            {
                module.Hide();
            }
        }

        /// <summary>
        /// Ignored for a null node or an empty animation key. Clearing the hovered reference makes
        /// the next GetTargetNode report a change as soon as any node is hovered again, even the
        /// same one.
        /// </summary>
        internal void Click(Node node)
        {
            if (node == null || _clickAnim.IsNullOrEmpty()) return;

            _hoveredNodeReference.SetObject(null);
            _animRoutine = CoroutineHelper.StartCoroutine(PlayAnimAndHide(node));

            foreach (var module in _modules)
            {
                module.Click(node);
            }
        }

        /// <summary>
        /// Replaces the candidates with this single node and clears both input modes. If no input
        /// arrives afterwards, TryGetWorld returns before clearing the list, so the node stays as
        /// the candidate.
        /// </summary>
        internal void FocusOn(Node node)
        {
            List<Node> hoverNodes = HoveredNodes;
            hoverNodes.Clear();
            hoverNodes.Add(node);
            _isMoving = false;
            _isPointing = false;
        }

        /// <summary>
        /// While set, TryLock reports locked until move and pointer input are both present in the
        /// same call.
        /// </summary>
        internal void LockTilMove(bool locked)
            => LockedTilMoved = locked;

        internal void Lock(bool locked)
            => Locked = locked;

        internal void SetSubmitInputAction(InputAction submit)
            => _submitView.SafeSetValue(submit);

        /// <summary>
        /// Target counts are only shown for multi-target actions. For example, current 2 and max 3
        /// show the sprites keyed 2 and 3; max 1 or less hides the whole group.
        /// </summary>
        internal void SetTargetsCount(int current, int max)
        {
            if (max <= 1)
            {
                _targetsRoot.SafeSetActive(false);
                return;
            }

            Sprite currentSprite = _targetsSprites?.GetValueOrDefault(current);
            Sprite maxSprite = _targetsSprites?.GetValueOrDefault(max);
            _currentTargets.SafeSetSprite(currentSprite);
            _maxTargets.SafeSetSprite(maxSprite);
            _targetsRoot.SafeSetActive(true);
        }

        /// <summary>
        /// Refills HoveredNodes around the current world position, drops invalid entries and lets
        /// modules adjust the list through the context. It then sorts the survivors by distance to
        /// the selector. When TryGetWorld fails, the list is left as TryGetWorld left it: cleared
        /// or untouched.
        /// </summary>
        private void ComputeHoveredNodes()
        {
            if (!TryGetWorld(out Vector3 world))
            {
                return;
            }

            Graph.FillNodesAtPosition(Context.extendGraph, world, HoveredNodes, _maxDistBetweenPointerAndNodeForHover);
            // Filtering happens before modules see the list.
            ClearInvalidHovered();
            Context.world = world;
            Context.currentIndex = CurrentIndex;

            foreach (var module in _modules)
            {
                module.ComputeHoveredNodes(Context);
            }

            if (HoveredNodes.IsNullOrEmpty()) return;

            // Closest to the selector comes first. ResolveConflicts may reorder the list again
            // when more than one node remains.
            _hoveredNodes.Sort(ComparisonClosestToPointer);

            if (!Superposition && HoveredNodes.Count > 1)
            {
                Superposition = true;
            }
        }

        /// <summary>
        /// Decides the input mode. Stick input forces move mode, and that mode persists until
        /// pointer input appears. Pointer input starts pointer mode, which persists until stick
        /// input. With neither mode active, the hover list is kept. In pointer mode without a valid
        /// pointer this call, for example over UI, the list is cleared and false is returned. In
        /// move mode with the stick released, the world position is the selector's own position.
        /// </summary>
        private bool TryGetWorld(out Vector3 world)
        {
            world = default;

            bool hasMove = TryGetMoveWorldPosition(out Vector3 moveWorld, out Vector3 diff);
            bool hasPointer = TryGetPointerWorldPosition(out Vector3 pointerWorld);

            // The first stick input while the selector is hidden teleports it to the
            // camera-centred node. The move position is then recomputed from there.
            if (hasMove && !_isMoving && !_selector.isActiveAndEnabled)
            {
                SelectorCurrentPosition = Camera.GetCameraCenteredNodePosition();
                hasMove = TryGetMoveWorldPosition(out moveWorld, out diff);
            }

            _isMoving = hasMove || _isMoving && !hasPointer;
            _isPointing = !_isMoving && (_isPointing || hasPointer);

            if (!_isMoving && !_isPointing) return false;

            HoveredNodes.Clear();

            if (!_isMoving && !hasPointer) return false;

            world = _isMoving ? moveWorld : pointerWorld;
            return true;
        }

        /// <summary>
        /// Keeps only nodes at exactly the same elevated position as the first entry that are
        /// neither gameplay-deactivated nor over a virtual hole. Iterating backwards keeps RemoveAt
        /// from skipping entries.
        /// </summary>
        private void ClearInvalidHovered()
        {
            if (_hoveredNodes.IsNullOrEmpty()) return;

            Vector3 elevatedPosition = _hoveredNodes[0].ElevatedPosition;

            for (int i = _hoveredNodes.Count - 1; i >= 0; i--)
            {
                Node node = _hoveredNodes[i];

                if (IsInvalid(node, elevatedPosition))
                {
                    _hoveredNodes.RemoveAt(i);
                }
            }
        }
        private bool IsInvalid(Node node, Vector3 elevatedPosition)
        {
            if (Graph.GameplayDeactivated(node)) return true;
            if (node.ElevatedPosition != elevatedPosition || Graph.HasVirtualHole(node)) return true;

            return false;
        }

        /// <summary>
        /// Scales the stick vector by _moveSpeed, giving a velocity per second.
        /// </summary>
        private bool TryGetMove(out Vector3 move)
        {
            bool hasMove = _moveSelector.SafeTryReadValue(out Vector2 raw);
            move = raw * _moveSpeed.SafeGetOrDefault();

            return hasMove;
        }

        /// <summary>
        /// Advances from the selector's position by one frame of movement. For example, speed 5,
        /// stick (1,0) and deltaTime 0.02 give a shift of 0.1 along x.
        /// </summary>
        private bool TryGetMoveWorldPosition(out Vector3 position, out Vector3 move)
        {
            bool hasMove = TryGetMove(out move);
            position = SelectorCurrentPosition;

            position += Time.deltaTime * move;

            return hasMove;
        }

        /// <summary>
        /// Fails while the application is unfocused or the pointer is over UI. Otherwise it uses
        /// the last pointer raycast, which only succeeds when the raycast is valid and the point
        /// action has a valid active control.
        /// </summary>
        private bool TryGetPointerWorldPosition(out Vector3 position)
        {
            if (! InputSystemUtilities.IsApplicationFocused() || InputSystemUtilities.IsPointerOnUI())
            {
                position = Vector3.zero;
                return false;
            }
            RaycastResult raycast = default;
            InputSystemUtilities.TryGetLastPointerRaycastResult(ref raycast);

            position = raycast.worldPosition;
            return raycast.isValid && _pointSelector.SafeIsActiveControlValid();
        }

        /// <summary>
        /// Sorts the graph's nodes with the same distance comparison and returns the nearest, or
        /// whatever SafeGet yields for an empty list.
        /// </summary>
        private Node GetClosestNodeToPointer()
        {
            using var closestNodes = PoolableList<Node>.Pool();
            Graph.FillAndSort(null, ComparisonClosestToPointer, closestNodes.List);

            return closestNodes.List.SafeGet(0);
        }

        /// <summary>
        /// Distance is measured to the selector's position, not the raw pointer. Nodes sharing an
        /// elevated position compare as equal.
        /// </summary>
        private int GetClosestNodeToPointer(Node a, Node b)
        {
            if (a.ElevatedPosition == b.ElevatedPosition) return 0;

            Vector3 pointer = SelectorCurrentPosition;
            bool isCloserToA = Vector3.Distance(a.ElevatedPosition, pointer) < Vector3.Distance(b.ElevatedPosition, pointer);
            return isCloserToA ? -1 : 1;
        }

        /// <summary>
        /// With two or more candidates, it enables the conflict inputs, applies any index step and
        /// then orders the stack.
        /// </summary>
        private void ResolveConflicts()
        {
            bool displayConflict = HoveredNodes.Count > 1;
            _conflictResolutionAxisAction.SafeRegisterPerform(ref _registeredConflictAxis, OnInputActionCallback, displayConflict);
            _conflictResolutionCycleButtonAction.SafeRegisterPerform(ref _registeredConflictCycleButton, OnInputActionCallback, displayConflict);

            if (!displayConflict) return;

            SetResolutionStrategy();
            HoveredNodes.Sort(ConflictResolutionComparison);
        }

        /// <summary>
        /// The cycle button wraps and the wheel clamps. With 3 nodes at index 2, cycling gives
        /// (2+1) mod 3 = 0, while a positive wheel gives 3, clamped to 2. A negative wheel lowers
        /// the index.
        /// </summary>
        private void SetResolutionStrategy()
        {
            bool hasWheelThreshold = _conflictResolutionAxisAction.SafeTryReadValue(out float wheel);
            bool isCycleButtonPressed = _conflictResolutionCycleButtonAction.SafeIsTriggerred();

            if (!hasWheelThreshold && !isCycleButtonPressed) return;

            if (HoveredNodes.Count > 1)
            {
                Cycled = true;
                if (isCycleButtonPressed)
                {
                    CurrentIndex = (CurrentIndex + 1).PositiveModulo(HoveredNodes.Count);
                    return;
                }

                bool isBelow = (wheel > 0);
                CurrentIndex += (isBelow) ? 1 : - 1;
                CurrentIndex = Mathf.Clamp(CurrentIndex, 0, HoveredNodes.Count - 1);
            }
            else
            {
                CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Higher Coordinates.z sorts first. When z is equal, a higher elevated y sorts first, so
        /// index 0 is the top of the stack.
        /// </summary>
        private int ConflictResolution(Node a, Node b)
        {
            if (a.Coordinates.z == b.Coordinates.z) return - (a.ElevatedPosition.y.CompareTo(b.ElevatedPosition.y));
            return - (a.Coordinates.z.CompareTo(b.Coordinates.z));
        }

        /// <summary>
        /// Subscribes the move and point inputs only while unlocked. With LockedTilMoved set, it
        /// returns true until stick and pointer input arrive together, which clears the flag. After
        /// that it returns Locked.
        /// </summary>
        private bool TryLock()
        {
            bool locked = Locked;
            _moveSelector.SafeRegisterPerform(ref _registeredMove, OnInputActionCallback, !locked);
            _pointSelector.SafeRegisterPerform(ref _registeredPoint, OnInputActionCallback, !locked);

            if (LockedTilMoved)
            {
                bool hasMove = TryGetMoveWorldPosition(out Vector3 moveWorld, out Vector3 diff);
                bool hasPointer = TryGetPointerWorldPosition(out Vector3 pointerWorld);

                if (hasMove && hasPointer) LockedTilMoved = false;
                else return true; 
            }

            return locked;
        }

        /// <summary>
        /// Shows or hides the selector, then places it and sets the elevation and stacking signs
        /// for the node at CurrentIndex.
        /// </summary>
        private void SetVisualFeedback()
        {
            SetActive();

            Node hovered = HoveredNodes.SafeGet(CurrentIndex);

            // When moving over empty space, the selector eases toward the nearest graph node. That
            // node drives the visuals, but it is not in HoveredNodes, so GetTargetNode still
            // returns null.
            if (hovered == null && _isMoving)
            {
                hovered = GetClosestNodeToPointer();
                SnapSelector(hovered.ElevatedPosition);
            }

            if (hovered == null)
            {
                _currentMoveVelocity = Vector3.zero;
                _elevation.sprite = null;
                return;
            }

            SnapSelector(hovered);
            SetElevation(hovered);
            SetConflictSigns();
        }

        /// <summary>
        /// The selector is visible while moving or when something is hovered. The "A" loop is
        /// restarted when the selector becomes visible, when its loop has stopped or when no
        /// animation is set.
        /// </summary>
        private void SetActive()
        {
            bool hasHovered = ! HoveredNodes.IsNullOrEmpty();
            bool showSelector = _isMoving || hasHovered;

            if (showSelector)
            {
                bool activeStateChanged = showSelector != _selector.gameObject.activeSelf;
                bool hasCurrentAnimRegistered = _selector.Current != null;
                bool animationNotPlaying = !_selector.PlayingLoop;
                if (activeStateChanged || animationNotPlaying || !hasCurrentAnimRegistered)
                {
                    OrientedMsAnimation anim = Table?.GetAnim("A")?.OrientedAnims.SafeGet(0);
                    _selector.Loop(anim);
                    _selector.StopTick();
                    _selector.InitTick();
                }
            }
            
            _selector.SafeSetGameobjectActive(showSelector);
        }

        /// <summary>
        /// In pointer mode the selector eases onto the node. With stick input it follows the stick
        /// directly, and the camera follows it if _snapCameraOnMove is set. With the stick released
        /// it eases back onto the node, and the camera follows the node only until the selector
        /// arrives.
        /// </summary>
        private void SnapSelector(Node hoveredNode)
        {
            if (! _isMoving)
            {
                SnapSelector(hoveredNode.ElevatedPosition);
                return;
            }

            if (TryGetMoveWorldPosition(out Vector3 move, out Vector3 diff))
            {
                _currentMoveVelocity = diff;
                SelectorCurrentPosition = move;
                if (_snapCameraOnMove) Camera.Focus(move, true);
                return;
            }

            if (SnapSelector(hoveredNode.ElevatedPosition)) return;

            if (_snapCameraOnMove) Camera.Focus(hoveredNode.ElevatedPosition, true);
        }

        /// <summary>
        /// Returns true once the selector is within 0.01 of the target and has been snapped onto
        /// it. Otherwise it moves one SmoothDamp step and returns false.
        /// </summary>
        private bool SnapSelector(Vector3 target)
        {
            Vector3 current = SelectorCurrentPosition;

            if (current == target || Vector3.Distance(current, target) < 0.01f)
            {
                SelectorCurrentPosition = target;
                return true;
            }

            SelectorCurrentPosition = Vector3.SmoothDamp(current, target, ref _currentMoveVelocity,
                                                         _moveSmoothDampTime.SafeGetOrDefault(),
                                                         _moveSmoothDampMaxVelocity.SafeGetOrDefault());
            return false;
        }

        /// <summary>
        /// Each module in order may replace the node's altitude. A sprite is shown only for a
        /// positive result.
        /// </summary>
        private void SetElevation(Node hoveredNode)
        {
            int altitude = hoveredNode.GetAltitude();
            foreach (var module in _modules)
            {
                altitude = module.ModifyElevation(Context, altitude);
            }

            _elevation.sprite = (altitude > 0) ? _elevationSprites.GetValueOrDefault(altitude) : null;
        }

        private void SetConflictSigns()
        {
            if (HoveredNodes.Count <= 1)
            {
                _hasNodeAboveSign.SafeSetValue(false);
                _hasNodeBelowSign.SafeSetValue(false);
                return;
            }

            // Index 0 is the top of the stack, so any index above 0 has a node above it. Any index
            // before the last has one below.
            bool hasNodeAbove = CurrentIndex > 0;
            bool hasNodeBelow = CurrentIndex < HoveredNodes.Count - 1;

            _hasNodeAboveSign.SafeSetValue(hasNodeAbove);
            _hasNodeBelowSign.SafeSetValue(hasNodeBelow);
        }

        /// <summary>
        /// Lists the selector position and every candidate, starring the one stored in
        /// _hoveredNodeReference. It adds the labels of props containing the first candidate.
        /// </summary>
        private void SetDebugText()
        {
            DebugText = _label;
            DebugText += "Pointer: " + SelectorCurrentPosition + "\n";

            if (HoveredNodes.IsNullOrEmpty())
            {
                DebugText += "NONE";
                return;
            }

            foreach (var node in HoveredNodes)
            {
                if (node == _hoveredNodeReference.Object) DebugText += "* ";
                DebugText += node + "\n";
            }

            using (var props = PoolableList<Prop>.Pool())
            {
                Graph.FillPropsContainingNode(HoveredNodes[0], props.List);

                if (!props.List.IsNullOrEmpty())
                {
                    DebugText += "\nProps:\n";
                    DebugText += props.List.ConcatToString("\n", p => p.Label(true));
                }
            }
        }

        private void TryStopAnim()
        {
            CoroutineHelper.SafeStopIfRunning(_animRoutine);
            _animRoutine = null;
            _selector.Renderer.SafeSetAlpha(1);
        }

        /// <summary>
        /// Shows the selector on the clicked node, plays the click animation once and waits for it
        /// to end. It then fades alpha to 0 with LerpAlpha and clears the sprite. Alpha is restored
        /// to 1 so the next display is opaque.
        /// </summary>
        private IEnumerator PlayAnimAndHide(Node node)
        {
            OrientedMsAnimation anim = Table?.GetAnim(_clickAnim)?.OrientedAnims.SafeGet(0);

            _selector.SafeSetGameobjectActive(true);
            _selector.transform.position = node.ElevatedPosition;
            _selector.PlayOnce(anim);
            _selector.StopTick();
            _selector.InitTick();

            while (_selector.IsPlaying)
            {
                yield return null;
            }

            yield return _selector.Renderer.LerpAlpha(0, 0.3f);
            _selector.Renderer.SafeSetSprite(null);
            _selector.Renderer.SafeSetAlpha(1);
        }

        /// <summary>
        /// Offers each listed tooltip to the factory, then starts the trigger and validate
        /// post-process routines when they provide one.
        /// </summary>
        private void PushTutorials()
        {
            foreach (var tooltip in _tutorials.GetValue)
            {
                _factory.TryPushTutorialToolTip(tooltip);
            }

            if (_triggerTuto.IsNotNull() && _triggerTuto.GetPostProcess(out IEnumerator triggerRoutine))
            {
                CoroutineHelper.StartCoroutine(triggerRoutine);
            }

            if (_validateTuto.IsNotNull() && _validateTuto.GetPostProcess(out IEnumerator validateRoutine))
            {
                CoroutineHelper.StartCoroutine(validateRoutine);
            }
        }

        /// <summary>
        /// WaitForCompletion blocks until the "selector" table is loaded. The handle is kept so
        /// ReleaseTable can release it.
        /// </summary>
        private void LoadTable()
        {
            _tableLoadOperation = CharacterAnimationsTable.LoadAsync("selector");
            _table = _tableLoadOperation.WaitForCompletion();
            _superposition.Table = _table;
        }

        /// <summary>
        /// The handle is released only when a table was obtained. The superposition view's
        /// reference is always cleared.
        /// </summary>
        private void ReleaseTable()
        {
            if (_table != null)
            {
                Addressables.Release(_tableLoadOperation);
                _table = null;
            }

            _superposition.Table = null;
        }

        private void OnInputAction(InputAction action)
        {
        }
    }
}
