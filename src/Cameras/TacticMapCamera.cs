/*
 * Pans and zooms a pixel-perfect camera over a tactic map by moving a follow target and changing
 * the camera's assets PPU. Every frame, MoveLerp smooth-damps the target toward a requested
 * position and ZoomLerp steps the PPU toward a target PPU. Focus methods, player input fed through
 * PlayerControllerUpdate, and scroll zoom set those two values. Cell bounds taken from the graph
 * become world and screen extremes, which clamp requested positions and decide MapFitsScreen; when
 * the map fits, the camera recentres instead of following input. Init has to run first, because
 * most paths read Graph, and Lock stops writes to the requested position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.U2D;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class TacticMapCamera : MonoBehaviour
    {
        #region Fields
        [SerializeField] Camera _camera = default;
        [SerializeField] PixelPerfectCamera _pixelPerfectCamera = default;
        [SerializeField] Transform _target = default;
        [SerializeField] Flow.NodeSelector _selector = default;
        [SerializeField] CharacterInstanceReference _selectedCharacter = default;
        [SerializeField] NodeReference _snapNode = default;

        [SerializeField] TacticMapCameraConfiguration _configuration = default;

        [SerializeField] Values.FloatValue _zoomFactor = default;

        [SerializeField] InputActionValueRef _scrollZoom = default;
        [SerializeField] InputActionValueRef _cameraMove = default;
        [SerializeField] InputActionValueRef _cameraPoint = default;
        [SerializeField] InputActionValueRef _cameraDrag = default;
        #endregion

        #region Override Properties
        /// <summary>
        /// Created once and cached, so every Register call passes the same delegate instance.
        /// </summary>
        Action OnSelectedCharacterChangedAction => _onSelectedCharacterChangedAction ??= OnSelectedCharacterChanged;
        #endregion

        #region Properties
        TilemapGraph Graph { get; set; }
        /// <summary>
        /// While Locked, every write is dropped, null included, so a position requested before
        /// locking is still chased and cannot be cleared until unlocked.
        /// </summary>
        Vector3? _targetPosition { get => _requestedPosition; set { if (Locked) return; _requestedPosition = value; } }
        /// <summary>
        /// With no pending request this falls back to the follow target's current position, so
        /// input offsets build on where the camera actually is.
        /// </summary>
        Vector3 TargetPosition => _targetPosition ?? _target.position;

        bool IsMoving { get; set; }
        bool IsPointing { get; set; }
        bool IsDragging { get; set; }

        Vector3 DragOrigin { get; set; }
        Vector3 DragWorldOrigin { get; set; }

        /// <summary>
        /// Any of the three flags counts as player-driven movement, which lets input override a
        /// pending automatic focus in TryGetMove.
        /// </summary>
        bool PlayerMoving => IsMoving || IsPointing || IsDragging;

        float OverridenZoomDuration { get; set; }
        float OverridenLerpDuration { get; set; }

        /// <summary>
        /// Awake replaces _targetPPU with the configured PPU, and the first SetTargetPPU replaces
        /// _lerpStartPPU with the camera's current PPU.
        /// </summary>
        int _targetPPU = 68;
        int _lerpStartPPU = 68;

        /// <summary>
        /// Snapping after move input stops needs the config flag, no usable pointer control and a
        /// usable move control, all three at once.
        /// </summary>
        bool SnapWhenWeDontMove => _configuration.SnapWhenWeDontMove && !_cameraPoint.SafeHasAnyValidControl() && _cameraMove.SafeHasAnyValidControl();

        /// <summary>
        /// World points built from corners of _bounds in RecomputeBounds, then shifted toward the
        /// visible rooms' barycentre.
        /// </summary>
        Vector3 BoundsLeftWorld { get; set; }
        Vector3 BoundsTopWorld { get; set; }
        Vector3 BoundsRightWorld { get; set; }
        Vector3 BoundsBottomWorld { get; set; }

        /// <summary>
        /// Screen projections of the world bounds, refreshed whenever the bounds are recomputed or
        /// the target moves in MoveLerp.
        /// </summary>
        Vector3 BoundsLeftScreen { get; set; }
        Vector3 BoundsTopScreen { get; set; }
        Vector3 BoundsRightScreen { get; set; }
        Vector3 BoundsBottomScreen { get; set; }

        Vector3 CamScreen => _camera.WorldToScreenPoint(_target.position);
        bool MapFitsScreen { get; set; }

        /// <summary>
        /// An override of zero or less means the configured duration applies.
        /// </summary>
        float ZoomDuration => OverridenZoomDuration > 0 ? OverridenZoomDuration : _configuration.ZoomDuration;

        bool Locked { get; set; }
        #endregion

        #region Exposed Properties
        public Camera Camera => _camera;
        public int CurrentPPU => _pixelPerfectCamera.assetsPPU;
        public bool HasMoveTarget => _targetPosition != null;
        #endregion

        #region Behaviour

        void Awake()
        {
            _targetPosition = null;
            _targetPPU = _configuration.PPU;

            // Puts the camera 10 units back along local Z; the focus methods keep requested
            // positions on Z = 0.
            _camera.transform.localPosition = -10 * Vector3.forward;
            Register(true);
        }

        void OnDestroy() => Register(false);

        void Register(bool toggle)
        {
            _selectedCharacter.Register(this, OnSelectedCharacterChangedAction, toggle);
        }

        /// <summary>
        /// Movement is interpolated before zoom; ZoomLerp may recompute bounds through SetPPU.
        /// </summary>
        void Update()
        {
            MoveLerp();
            ZoomLerp();
        }

        void OnDrawGizmos()
        {
            // Graph stays null until Init, so the editor can draw before any map exists.
            if (Graph.Safe()?.Graph == null)
                return;

            Gizmos.color = Color.yellow;

            Gizmos.DrawWireSphere(Graph.Graph.Nodes.Barycentre(), .3f);

            Gizmos.color = Color.magenta.SetAlpha(.5f);

            Gizmos.DrawWireSphere(BoundsLeftWorld, .3f);
            Gizmos.DrawWireSphere(BoundsTopWorld, .3f);
            Gizmos.DrawWireSphere(BoundsRightWorld, .3f);
            Gizmos.DrawWireSphere(BoundsBottomWorld, .3f);

            Gizmos.color = Color.red.SetAlpha(.5f);
        }

        #endregion

        #region Public

        public void ResetBounds()
        {
            var newBounds = Graph.GetBounds();
            SetBounds(newBounds);
        }

        /// <summary>
        /// Widens each side by 100 cells with no BoundsOffset, e.g. x 0..20 becomes -100..120,
        /// which loosens clamping until SetBounds or ResetBounds replaces _bounds.
        /// </summary>
        public void ExpandBounds()
        {
            _bounds.xMax += 100;
            _bounds.xMin -= 100;
            _bounds.yMax += 100;
            _bounds.yMin -= 100;

            RecomputeBounds();
        }

        /// <summary>
        /// An empty list counts as everyone visible, so Barycentre is never taken over zero nodes.
        /// When a target is off screen, the camera centres on all targets, either by jumping and
        /// skipping frames or by smoothing until settled, then checks visibility again before
        /// calling MaximumZoomOut.
        /// </summary>
        public IEnumerator FocusTargets(List<Node> targets, bool immediate = true)
        {
            if (CanSeeEveryone(targets))
                yield break;

            var center = targets.Barycentre();

            if (immediate)
            {
                FocusImmediate(center);

                // Waits FocusFramesSkip frames before the second visibility check.
                yield return Skip();
            }
            else
            {
                Focus(center);

                // Gives MoveLerp one frame to start, on top of the frame WaitReachTarget yields
                // itself.
                yield return null;

                yield return WaitReachTarget();
            }

            if (!CanSeeEveryone(targets))
                MaximumZoomOut();
        }

        public void FocusTargetsAsync(List<Node> targets) => CoroutineHelper.StartCoroutine(FocusTargets(targets, false));

        public void Lock(bool lockCamera)
        {
            Locked = lockCamera;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Bounds start from the first room alone, padded by BoundsOffset, and the camera then
        /// focuses that room's focus node.
        /// </summary>
        internal void Init(TacticMapRoom firstRoom, TilemapGraph graph, EDirection direction)
        {
            Graph = graph;

            BoundsInt init = firstRoom.GetBounds();
            SetBounds(init);

            FocusRoom(firstRoom);
        }

        /// <summary>
        /// Saves the current target and sets _playingReveal, which makes ComputeBoundsTopWorld skip
        /// its node scan while the bounds are grown to the whole graph.
        /// </summary>
        internal void BeforeReveal(TacticMapRoom newRoom)
        {
            _targetBeforeReveal = TargetPosition;
            _playingReveal = true;

            ResetBounds();
        }

        internal void AfterReveal(bool resetPosition)
        {
            _playingReveal = false;

            var newBounds = Graph.GetBounds();
            SetBounds(newBounds);

            if (!resetPosition)
                return;

            // A map larger than the screen returns to the saved position; a map that fits is
            // centred instead.
            if (!MapFitsScreen)
                _targetPosition = _targetBeforeReveal;
            else
                FocusCenter();
        }

        internal bool IsInViewport(Transform t)
        {
            if (t == null)
                return false;

            return IsInViewport(t.position);
        }

        internal bool IsInViewport(Vector3 position)
        {
            var screen = _camera.WorldToScreenPoint(position);

            // Strict comparisons, so a point exactly on a window edge counts as outside.
            return screen.x > 0 && screen.x < _camera.scaledPixelWidth && screen.y > 0 && screen.y < _camera.scaledPixelHeight;
        }

        internal Vector3 GetCameraCenteredNodePosition(bool ignoreElevation = false)
        {
            // Vector3Int division truncates: position (-2,-2) with size (25,15) gives (12,7) for
            // half the size, so the centre cell is (10,5).
            var center = _bounds.position + _bounds.size / 2;

            return CellToWorld(center, ignoreElevation);
        }

        /// <summary>
        /// A null CurrentNode ends in FocusCharacter without moving.
        /// </summary>
        internal void FocusEnemy(CharacterInstance enemy) => FocusCharacter(enemy.CurrentNode, EDirection.NONE, 0);

        internal IEnumerator FocusEnemy(Node node)
        {
            FocusCharacter(node, EDirection.NONE, 0);

            // Waits 0.3 seconds before the velocity check.
            yield return new RentetorWaitForSeconds(.3f);

            yield return WaitReachTarget();
        }

        internal void FocusBoss(BossInstance boss, Vector3 offset = default)
        {
            if (boss.CurrentNode == null)
                return;

            FocusCharacter(boss.CurrentNode, EDirection.NONE, 0, offset);
        }

        internal IEnumerator FocusBossRoutine(BossInstance boss, Vector3 offset = default)
        {
            FocusBoss(boss, offset);

            yield return WaitReachTarget();
        }

        public IEnumerator FocusNode(Node node)
        {
            FocusCharacter(node, EDirection.NONE, 0);

            yield return WaitReachTarget();
        }

        public IEnumerator FocusNode(Node node, Vector3 offset)
        {
            FocusCharacter(node, EDirection.NONE, 0, offset);

            yield return WaitReachTarget();
        }

        /// <summary>
        /// A direction other than NONE aims at the neighbour paddingOffset steps away that way, not
        /// at the node itself.
        /// </summary>
        internal IEnumerator Focus(Node node, EDirection direction, int paddingOffset = 0)
        {
            FocusCharacter(node, direction, paddingOffset);

            yield return WaitReachTarget();
        }

        public void Focus(Vector3 position, bool clamp = true)
        {
            // Z is flattened first so clamping and arrival checks compare on the map plane.
            position = position.SetZ(0);

            if (clamp)
                SetWorldPosition(position);
            else
                _targetPosition = position;

            // Clearing these flags lets TryGetMove return false while this focus is pending, so
            // leftover move or edge-pan state cannot override it; a drag is not cleared.
            IsMoving = false;
            IsPointing = false;
        }

        public IEnumerator FocusRoutine(Vector3 position, bool clamp = true)
        {
            Focus(position, clamp);

            yield return WaitReachTarget();
        }

        /// <summary>
        /// Writes the transform directly, bypassing the locked setter, so Locked is checked here.
        /// Clearing the request and velocity leaves MoveLerp idle and lets WaitReachTarget finish
        /// at once.
        /// </summary>
        public void FocusImmediate(Vector3 position)
        {
            if (Locked)
                return;

            _targetPosition = null;
            _target.position = position;
            _velocity = Vector3.zero;
        }

        public IEnumerator FocusRoomRoutine(TacticMapRoom room)
        {
            FocusRoom(room);

            yield return WaitReachTarget();
        }

        internal void OverrideLerpDuration(float duration) => OverridenLerpDuration = duration;

        public void ResetTargetBeforeReveal() => _targetBeforeReveal = TargetPosition;

        /// <summary>
        /// When the map fits the screen, each call recentres and pan input is ignored; zoom input
        /// is read either way.
        /// </summary>
        internal void PlayerControllerUpdate()
        {
            ZoomControls();

            if (MapFitsScreen)
            {
                FocusCenter();
                return;
            }

            bool isMoving;
            bool isPointing;

            Vector3 moveWorld;
            Vector3 pointerWorld;
            Vector3 dragWorld;

            if (TryGetMove(out isMoving, out isPointing, out moveWorld, out pointerWorld, out dragWorld))
                PerformMove(isMoving, moveWorld, pointerWorld, dragWorld);
        }

        bool TryGetMove(out bool isMoving, out bool isPointing, out Vector3 moveWorld, out Vector3 pointerWorld, out Vector3 dragWorld)
        {
            // An automatic focus in progress wins unless the player is already moving, pointing or
            // dragging.
            if (_targetPosition != null && !PlayerMoving)
            {
                isMoving = false;
                isPointing = false;

                moveWorld = Vector3.zero;
                pointerWorld = Vector3.zero;
                dragWorld = Vector3.zero;

                return false;
            }

            isMoving = TryGetMoveWorldPosition(out moveWorld);
            isPointing = TryGetPointerWorldPosition(out pointerWorld);

            // Move input sets IsMoving; with no move input it stays true unless edge pointing
            // starts. E.g. keys released with no pointer: IsMoving stays true and PerformMove may
            // snap. IsPointing then latches until move input resumes or Focus clears it.
            IsMoving = isMoving || (IsMoving && !isPointing);
            IsPointing = !IsMoving && (IsPointing || isPointing);

            // A drag in progress reports a move even when no other flag is set.
            if (TryGetDrag(out dragWorld))
                return true;

            return PlayerMoving;
        }

        bool TryGetDrag(out Vector3 dragWorld)
        {
            Vector2 pointerScreen;

            // With no readable pointer, no drag action, or a drag not in progress, any running
            // drag ends and the node selector is released.
            if (!_cameraPoint.SafeTryReadValue(out pointerScreen) || _cameraDrag.SafeGetOrDefault() == null || !_cameraDrag.GetValue.inProgress)
            {
                dragWorld = default;

                if (IsDragging)
                {
                    IsDragging = false;
                    _selector.Lock(false);
                }

                return false;
            }

            var viewWidth = _camera.scaledPixelWidth;
            var viewHeight = _camera.scaledPixelHeight;

            // Clamping to the window stops the drag from going on growing once the pointer leaves
            // it.
            pointerScreen = pointerScreen.ClampX(0, viewWidth);
            pointerScreen = pointerScreen.ClampY(0, viewHeight);

            // Only the difference from DragOrigin is used, so the centring cancels out: pressing
            // at x 500 and moving to 540 with MoveSpeedByDrag 0.01 adds 0.4 to the world x of
            // DragWorldOrigin.
            Vector3 screenViewportOffset = new Vector3(pointerScreen.x - viewWidth / 2f, pointerScreen.y - viewHeight / 2f);

            IsDragging = true;

            // The anchor is taken only on the press frame, and the selector stays locked until the
            // drag ends in the branch above.
            if (_cameraDrag.GetValue.WasPressedThisFrame())
            {
                DragOrigin = screenViewportOffset;
                DragWorldOrigin = TargetPosition;
                _selector.Lock(true);
            }

            Vector3 dragOffset = (screenViewportOffset - DragOrigin) * _configuration.MoveSpeedByDrag;

            dragWorld = DragWorldOrigin + dragOffset;
            return true;
        }

        void PerformMove(bool isMoving, Vector3 moveWorld, Vector3 pointerWorld, Vector3 dragWorld)
        {
            // Priority is drag, then move input, then edge pointing; each target is clamped
            // through SetWorldPosition.
            if (IsDragging)
            {
                SetWorldPosition(dragWorld);
                return;
            }

            if (IsMoving)
            {
                if (isMoving)
                    SetWorldPosition(moveWorld);
                else if (SnapWhenWeDontMove)
                {
                    // After move input stops, the camera can settle on the snap node's elevated
                    // position, flattened to Z = 0.
                    var snapNode = _snapNode.SafeGetObject();

                    if (snapNode == null)
                        return;

                    SetWorldPosition(snapNode.ElevatedPosition.SetZ(0));
                }
            }
            else if (IsPointing)
            {
                SetWorldPosition(pointerWorld);
            }
        }

        #endregion

        #region PPU

        /// <summary>
        /// Waits until the camera's current PPU equals the configured PPU, so it keeps waiting if
        /// another target PPU is set in the meantime.
        /// </summary>
        public IEnumerator ResetPPU()
        {
            SetTargetPPU(_configuration.PPU);

            while (_pixelPerfectCamera.assetsPPU != _configuration.PPU)
            {
                yield return null;
            }
        }

        public IEnumerator PPURoutine(int ppu)
        {
            SetTargetPPU(ppu);

            while (_pixelPerfectCamera.assetsPPU != ppu)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Does nothing unless force is true; with force, the target and current PPU are set
        /// together, so ZoomLerp has nothing left to interpolate.
        /// </summary>
        public void SetPPUImmediate(int targetPPU, bool force = false)
        {
            if (!force)
                return;

            _targetPPU = targetPPU;
            SetPPU(targetPPU, true);
        }

        public void MaximumZoomOut()
        {
            var maxPPU = _configuration.MaxDezoomPPU();
            SetPPUImmediate(maxPPU);
        }

        /// <summary>
        /// Locks the selector until the next move, jumps to the hovered point, requests the maximum
        /// dezoom, then unlocks after TemporaryNodeLockDuration through a separate coroutine.
        /// </summary>
        public void MaximumZoomOut(Vector3 hovered)
        {
            _selector.LockTilMove(true);
            FocusImmediate(hovered);

            MaximumZoomOut();

            CoroutineHelper.StartCoroutine(WaitAndUnlockSelector(_configuration.TemporaryNodeLockDuration));
        }

        internal void OverrideZoomDuration(float duration) => OverridenZoomDuration = duration;

        IEnumerator WaitAndUnlockSelector(float delay)
        {
            yield return new RentetorWaitForSeconds(delay);
            _selector.LockTilMove(false);
        }

        void ResetZoom()
        {
            _selector.LockTilMove(false);
            SetPPUImmediate(68);
        }

        /// <summary>
        /// The selector stays locked for the whole smooth focus plus TemporaryNodeLockDuration.
        /// </summary>
        public IEnumerator MaximumZoomOut(List<Node> nodes)
        {
            _selector.LockTilMove(true);
            yield return FocusTargets(nodes, false);

            yield return WaitAndUnlockSelector(_configuration.TemporaryNodeLockDuration);
        }

        #endregion

        #region Private
        bool CanSeeEveryone(List<Node> targets)
        {
            foreach (var target in targets)
            {
                // Elevated positions are tested, because those are where the nodes appear on
                // screen.
                if (!IsInViewport(target.ElevatedPosition))
                    return false;
            }

            return true;
        }

        IEnumerator Skip()
        {
            for (int i = 0; i < _configuration.FocusFramesSkip; i++)
                yield return null;
        }

        void ZoomControls()
        {
            // Each triggered scroll moves one step from the target PPU, not from the animated
            // value, so quick scrolls add up.
            if (!_scrollZoom.SafeIsTriggerred())
                return;

            bool zoomIn = _scrollZoom.SafeReadValue<float>() > 0;

            int ppu = _configuration.GetPPU(_targetPPU, zoomIn);
            SetTargetPPU(ppu);
        }

        void SetTargetPPU(int targetPPU)
        {
            // The new interpolation starts from the PPU shown now, which may lie partway through a
            // previous zoom.
            _lerpStartPPU = _pixelPerfectCamera.assetsPPU;

            var previousTarget = _targetPPU;
            _targetPPU = targetPPU;

            _zoomTimer = 0;

            if (previousTarget != _targetPPU)
            {
                // Pre-advances the timer by the share of the path already covered: previous target
                // 68, current 60, new target 52 gives 1 - 8/16 = 0.5, so the timer starts at half
                // of ZoomDuration and the next frame shows about 56. Turning back, as in 68, 60,
                // 76, gives 1 - 16/8 = -1, clamped to 0. The result is also clamped to at most 1
                // second. Equal targets skip this, which avoids dividing by zero.
                var newTargetPercent = 1 - (Mathf.Abs(_lerpStartPPU - _targetPPU) / (float)Mathf.Abs(previousTarget - _targetPPU));
                _zoomTimer = Mathf.Clamp(ZoomDuration * newTargetPercent, 0f, 1f);
            }
        }

        void ZoomLerp()
        {
            if (_pixelPerfectCamera.assetsPPU == _targetPPU)
                return;

            _zoomTimer += Time.deltaTime;
            float percent = Mathf.Clamp(_zoomTimer / ZoomDuration, 0f, 1f);

            // Rounding keeps the PPU whole, and the final frame, at percent 1, lands exactly on
            // _targetPPU and stops the interpolation.
            int targetPPU = Mathf.RoundToInt(Mathf.Lerp(_lerpStartPPU, _targetPPU, percent));
            SetPPU(targetPPU, true);
        }

        void SetPPU(int ppu, bool force = false)
        {
            // Does nothing unless force is true; both calls in this document pass true.
            if (!force)
                return;

            _pixelPerfectCamera.assetsPPU = ppu;

            // Configured PPU over current PPU: 68 over 34 gives 2, so the factor grows as the view
            // zooms out.
            var zoomFactor = _configuration.PPU / (float)_pixelPerfectCamera.assetsPPU;
            _zoomFactor.SafeSet(zoomFactor);

            // Zoom changes the screen-space size of the bounds, so the extremes and MapFitsScreen
            // are rebuilt.
            RecomputeBounds();
        }

        void MoveLerp()
        {
            if (_targetPosition == null)
                return;

            var target = _targetPosition.Value;
            var current = _target.position;

            // Within 0.01 units the target is snapped and the request cleared, ending the damp
            // instead of creeping toward it forever.
            if (target == current || Vector3.Distance(current, target) < .01f)
            {
                OnReachTarget();
                return;
            }

            // _velocity carries across frames, and WaitReachTarget reads it to decide when
            // movement has settled.
            _target.position = Vector3.SmoothDamp(current, target, ref _velocity, _configuration.SmoothTime);
            RecomputeScreenBounds();
        }

        bool TryGetMoveWorldPosition(out Vector3 targetWorld)
        {
            targetWorld = TargetPosition;

            Vector2 moveDirection;

            if (!_cameraMove.SafeTryReadValue(out moveDirection))
                return false;

            // Offset is frame time times input direction times MoveSpeedByInput, added to the
            // current target.
            Vector3 moveOffset = Time.deltaTime * moveDirection * _configuration.MoveSpeedByInput;

            targetWorld += moveOffset;

            return true;
        }

        bool TryGetPointerWorldPosition(out Vector3 targetWorld)
        {
            targetWorld = TargetPosition;

            Vector2 pointerScreen;

            // Edge panning is off when the pointer is outside the window, over UI, or the map fits
            // the screen; the dwell timer resets in each case.
            if (!_cameraPoint.SafeTryReadValue(out pointerScreen) || MapFitsScreen || pointerScreen.x < 0 || pointerScreen.y < 0 || pointerScreen.x > _camera.scaledPixelWidth || pointerScreen.y > _camera.scaledPixelHeight || InputSystemUtilities.IsPointerOnUI())
            {
                _timePointerSpentInTriggerZone = 0;
                return false;
            }

            float viewWidth = _camera.scaledPixelWidth;
            float viewHeight = _camera.scaledPixelHeight;

            var panningZone = _configuration.PointerEdgePanningZoneInPercent;

            // The inner rectangle is inset by the panning share on each side: width 1920 and zone
            // 0.05 leave bands x < 96 and x > 1824.
            if (pointerScreen.x > viewWidth * panningZone && pointerScreen.x < viewWidth * (1 - panningZone) && pointerScreen.y > viewHeight * panningZone && pointerScreen.y < viewHeight * (1 - panningZone))
            {
                _timePointerSpentInTriggerZone = 0;
                return false;
            }

            _timePointerSpentInTriggerZone += Time.deltaTime;

            // The pointer must stay in the edge band for PointerEdgePanningMinimumDuration seconds
            // before panning starts.
            if (_timePointerSpentInTriggerZone < _configuration.PointerEdgePanningMinimumDuration)
                return false;

            Vector3 screenSpacePoint = new Vector3(pointerScreen.x - viewWidth / 2, pointerScreen.y - viewHeight / 2);
            // The direction is normalised, so pan speed does not depend on how far from the centre
            // the pointer sits.
            Vector3 pointerDirection = screenSpacePoint.normalized;

            Vector3 pointerOffset = Time.deltaTime * pointerDirection * _configuration.MoveSpeedByPointer;

            targetWorld += pointerOffset;

            return _cameraPoint.SafeIsTriggerred();
        }

        Action _onSelectedCharacterChangedAction;

        void FocusRoom(TacticMapRoom room)
        {
            var focusNode = Graph.Graph.GetFocusNode(room);
            FocusCharacter(focusNode, EDirection.NONE, 0);
        }

        /// <summary>
        /// Looks up the node at the cell centre; if one exists, its elevated or flat position is
        /// mapped back to a cell and returned as that cell's world origin, otherwise the plain
        /// cell's origin is returned.
        /// </summary>
        Vector3 CellToWorld(Vector3Int cell, bool ignoreElevation = false)
        {
            var worldCell = Graph.Grid.GetCellCenterWorld(cell);
            var node = Graph.Graph.GetNode(worldCell, true);

            if (node != null)
            {
                var elevatedWorldCell = ignoreElevation ? node.Position : node.ElevatedPosition;
                var elevatedCell = Graph.Grid.WorldToCell(elevatedWorldCell);

                return Graph.Grid.CellToWorld(elevatedCell);
            }

            return Graph.Grid.CellToWorld(cell);
        }

        public void FocusCenter()
        {
            // Centre of the padded bounds, found with integer division, mapped without elevation
            // and written to Z = 0 without clamping.
            var center = _bounds.position + _bounds.size / 2;

            var targetTargetCenter = CellToWorld(center, true);

            _targetPosition = targetTargetCenter.SetZ(0);
        }

        public IEnumerator FocusCenter(Vector2 offset)
        {
            var center = _bounds.position + _bounds.size / 2;

            var targetTargetCenter = CellToWorld(center, true);
            targetTargetCenter += offset.ToVector3();

            _targetPosition = targetTargetCenter.SetZ(0);

            yield return WaitReachTarget();
        }

        void FocusCharacter(Node node, EDirection direction, int focusPadding, Vector3 offset = default)
        {
            // When the map fits, FocusCenter owns the position, so character focus is ignored.
            if (MapFitsScreen || node == null)
                return;

            if (direction == EDirection.NONE)
            {
                Focus(node.ElevatedPosition + offset);
                return;
            }

            var candidate = Graph.Graph.DistantNeighbour(node, direction, focusPadding);

            // Falls back to the node itself when no neighbour exists at that distance.
            candidate ??= node;

            Focus(candidate.ElevatedPosition + offset);
        }

        Vector3 GetNorthExtreme()
        {
            // The target position at which the left bound sits on the left screen edge and the top
            // bound on the top edge; ClampWorld uses its x as the minimum and its y as the
            // maximum.
            return GetWorldFromScreenOffset(GetOffsetFocusLeftTop(BoundsLeftScreen, BoundsTopScreen));
        }

        Vector3 GetSouthExtreme()
        {
            // The target position at which the right bound sits on the right screen edge and the
            // bottom bound on the bottom edge, giving the maximum x and minimum y.
            return GetWorldFromScreenOffset(GetOffsetFocusRightBottom(BoundsRightScreen, BoundsBottomScreen));
        }

        Vector3 GetOffsetFocusLeftTop(Vector3 leftEdgeScreenPoint, Vector3 topEdgeScreenPoint)
        {
            var fromLeft = -leftEdgeScreenPoint.x;
            var fromBottom = _camera.scaledPixelHeight - topEdgeScreenPoint.y;

            // Works out to (left.x, top.y - height): a left bound drawn at screen x = -300 needs
            // the target moved 300 pixels left.
            return -new Vector3(fromLeft, fromBottom);
        }

        Vector3 GetOffsetFocusRightBottom(Vector3 rightEdgeScreenPoint, Vector3 bottomEdgeScreenPoint)
        {
            var fromRight = _camera.scaledPixelWidth - rightEdgeScreenPoint.x;
            var fromBottom = -bottomEdgeScreenPoint.y;

            return -new Vector3(fromRight, fromBottom);
        }

        Vector3 GetWorldFromScreenOffset(Vector3 screenspaceOffset)
        {
            var edgePositionWorld = _camera.ScreenToWorldPoint((CamScreen + screenspaceOffset));
            // Z is dropped because the screen point keeps the target's depth.
            edgePositionWorld = new Vector3(edgePositionWorld.x, edgePositionWorld.y, 0);

            return edgePositionWorld;
        }

        void SetBounds(BoundsInt bounds)
        {
            _bounds = bounds;

            // Pads every side by BoundsOffset: offset 2 turns x 0..10 into -2..12.
            _bounds.xMax += _configuration.BoundsOffset;
            _bounds.xMin -= _configuration.BoundsOffset;
            _bounds.yMax += _configuration.BoundsOffset;
            _bounds.yMin -= _configuration.BoundsOffset;

            RecomputeBounds();
        }

        void RecomputeBounds()
        {
            if (Graph.IsNull() || Graph.Graph == null)
                return;

            // The extremes are shifted by the gap between the visible rooms' barycentre and the
            // bounds centre, so clamping centres on what is visible.
            var visibleRoomsCenter = Graph.Graph.VisibleRoomsBarycentre();
            var boundsCenter = GetBoundsCenterWorld();

            var centerOffset = visibleRoomsCenter - boundsCenter;

            // Left uses the (xMin, yMax) corner, right uses (xMax, yMin), and bottom uses (xMin,
            // yMin) without elevation.
            BoundsLeftWorld = CellToWorld(new Vector3Int(_bounds.xMin, _bounds.yMax, 0));
            BoundsTopWorld = ComputeBoundsTopWorld();
            BoundsRightWorld = CellToWorld(new Vector3Int(_bounds.xMax, _bounds.yMin, 0));
            BoundsBottomWorld = CellToWorld(new Vector3Int(_bounds.xMin, _bounds.yMin, 0), true);

            BoundsLeftWorld += centerOffset;
            BoundsTopWorld += centerOffset;
            BoundsRightWorld += centerOffset;
            BoundsBottomWorld += centerOffset;

            RecomputeScreenBounds();

            // The map fits only when both its screen width and height are within the window.
            MapFitsScreen = BoundsRightScreen.x - BoundsLeftScreen.x <= _camera.scaledPixelWidth && BoundsTopScreen.y - BoundsBottomScreen.y <= _camera.scaledPixelHeight;
        }

        void RecomputeScreenBounds()
        {
            BoundsLeftScreen = _camera.WorldToScreenPoint(BoundsLeftWorld);
            BoundsTopScreen = _camera.WorldToScreenPoint(BoundsTopWorld);
            BoundsRightScreen = _camera.WorldToScreenPoint(BoundsRightWorld);
            BoundsBottomScreen = _camera.WorldToScreenPoint(BoundsBottomWorld);
        }

        Vector3 GetBoundsCenterWorld()
        {
            var boundsCenter = _bounds.position + _bounds.size / 2;
            return CellToWorld(boundsCenter);
        }

        Vector3 ComputeBoundsTopWorld()
        {
            var mostNorthNodePosition = CellToWorld(new Vector3Int(_bounds.xMax, _bounds.yMax, 0));

            // During a reveal only the bound corner is used, not the raised node scan.
            if (_playingReveal)
                return mostNorthNodePosition;

            foreach (var node in Graph.Graph.Nodes)
            {
                // Only y is raised, to the highest elevated node, so elevated tiles above the
                // corner stay reachable.
                if (node.ElevatedPosition.y > mostNorthNodePosition.y)
                    mostNorthNodePosition = mostNorthNodePosition.SetY(node.ElevatedPosition.y);
            }

            return mostNorthNodePosition;
        }

        Vector3 ClampWorld(Vector3 world)
        {
            var northExtreme = GetNorthExtreme();
            var southExtreme = GetSouthExtreme();

            world = world.ClampX(northExtreme.x, southExtreme.x);
            world = world.ClampY(southExtreme.y, northExtreme.y);

            return world;
        }

        void SetWorldPosition(Vector3 world)
        {
            world = ClampWorld(world);
            _targetPosition = world;
        }

        void OnSelectedCharacterChanged()
        {
            // No focus when nothing is selected, before Init, or when the character is already on
            // screen.
            if (_selectedCharacter.Object == null || Graph == null || IsInViewport(_selectedCharacter.Object.transform))
                return;

            FocusCharacter(_selectedCharacter.Object.CurrentNode, EDirection.NONE, 0);
        }
        #endregion

        #region Plumbing

        /// <summary>
        /// Seconds elapsed in the current zoom, reset or pre-advanced by SetTargetPPU.
        /// </summary>
        float _zoomTimer;

        Vector3 _velocity;

        /// <summary>
        /// Seconds the pointer has stayed in the edge band, reset whenever it leaves or is
        /// rejected.
        /// </summary>
        float _timePointerSpentInTriggerZone;

        /// <summary>
        /// Cell bounds after padding; every extreme and centre is derived from it.
        /// </summary>
        BoundsInt _bounds;

        /// <summary>
        /// Backing store for _targetPosition, which should be written through that property so Lock
        /// applies.
        /// </summary>
        Vector3? _requestedPosition;

        Vector3 _targetBeforeReveal;

        bool _playingReveal;

        IEnumerator WaitReachTarget()
        {
            // With an override, the component is disabled so Update's MoveLerp and ZoomLerp stop
            // while the explicit lerp runs, then the arrival snap is applied before re-enabling.
            if (OverridenLerpDuration > 0)
            {
                enabled = false;

                yield return _target.LerpPosition(OverridenLerpDuration, TargetPosition);

                OnReachTarget();
                enabled = true;
                yield break;
            }

            // One frame lets MoveLerp give _velocity a value; without it, a focus starting at rest
            // would end immediately, since velocity begins at zero.
            yield return null;

            // Settled means speed at or below 0.05 units per second, not the exact arrival that
            // MoveLerp handles.
            while (_velocity.magnitude > .05f)
                yield return null;
        }

        void OnReachTarget()
        {
            _velocity = default;
            // Snaps to the requested position before clearing it; while Locked, the clear is
            // dropped and the request stays pending.
            _target.position = TargetPosition;
            _targetPosition = null;
        }

        #endregion
    }
}
