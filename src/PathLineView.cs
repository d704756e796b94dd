/*
 * Draws a single path as arrow sprites taken from the "arrow" animation table, which is loaded
 * synchronously at Start and released on destroy. DrawPath visits every node, and Draw picks for
 * each one either a two-part jump-over animation or a line, tip or angle sprite, plus an optional
 * arrow toward a jump at the next node. GetAnim builds the animation name from those flags,
 * PlayAnim picks the oriented variant and the flips, and TryDrawSprite paints its first sprite.
 * While a PathDrawOverrideScope is open, sprites are tinted and each sprite is drawn at most once
 * per node across several DrawNoClear calls.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/" + nameof(TacticMap) + "/View/PathLineView")]
    public class PathLineView : BasePathView
    {
        /// <summary>
        /// When this target reads true, DrawPath draws nothing at all.
        /// </summary>
        [SerializeField]
        private BoolTarget _isSpecialAction;

        private CharacterAnimationsTable _table;
        private AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;

        private bool _hasColorOverride;
        private Color _overridenColor;
        /// <summary>
        /// Record of the sprites already drawn on each node; it exists only while a color override
        /// is active and is null otherwise.
        /// </summary>
        private PoolableDictionary<Node, PoolableList<Sprite>> _signs = null;

        private CharacterAnimationsTable Table { get => _table; }
        /// <summary>
        /// Pooled disposable that turns the override on in Get and off in Dispose, so a using block
        /// brackets a batch of DrawNoClear calls. Dispose returns the scope to the pool, so the
        /// instance must not be touched afterwards.
        /// </summary>
        public class PathDrawOverrideScope : IPoolable, IDisposable
        {
            private PathLineView _view;

            public PathDrawOverrideScope() { }
            public static PathDrawOverrideScope Get(PathLineView view, Color color)
            {
                PathDrawOverrideScope scope = StaticPooler<PathDrawOverrideScope>.Get();
                scope._view = view;
                view.OverrideDraw(color);
                return scope;
            }
            public void Prepare() { }
            public void ResetElement() { }
            public void Dispose()
            {
                _view.ClearDrawOverride();
                _view = null;
                StaticPooler.Free(this);
            }
        }
        private void Start()
        {
            LoadTable();
        }

        private void OnDestroy()
        {
            ReleaseTable();
        }

        /// <summary>
        /// Each call starts a fresh, empty per-node sprite record along with the tint.
        /// </summary>
        public void OverrideDraw(Color color)
        {
            _hasColorOverride = true;
            _overridenColor = color;
            _signs = PoolableDictionary<Node, PoolableList<Sprite>>.Pool();
        }
        /// <summary>
        /// Frees each per-node sprite list before the dictionary itself, then nulls the reference
        /// so TryDrawSprite stops deduplicating. With no override active it only resets the color.
        /// </summary>
        public void ClearDrawOverride()
        {
            _hasColorOverride = false;
            _overridenColor = default;
            if (_signs != null)
            {
                foreach (PoolableList<Sprite> sprites in _signs.Dictionary.Values)
                    sprites.Free();
                _signs.Free();
                _signs = null;
            }
        }

        /// <summary>
        /// Draws one path without calling Clear, so several paths can be layered; the path still
        /// passes through DrawPath's single-path and special-action checks.
        /// </summary>
        public void DrawNoClear(PathContext pathContext)
        {
            using (PoolableList<PathContext>.Pool(out var contexts))
            {
                contexts.Add(pathContext);
                DrawPath(contexts);
            }
        }
        protected override void DrawPath(List<PathContext> paths)
        {
            // Only a list of exactly one path is drawn; with two or more paths nothing is drawn.
            if (_isSpecialAction.SafeGetValue(false) || paths.Count != 1) return;
            NodePath path = paths.SafeGet(0)?.path;
            if (path == null || path.Nodes.IsNullOrEmpty()) return;

            // Every index is drawn, including both ends; Draw treats index 0 and the last index as
            // tips.
            int i, l;
            for (i = 0, l = path.Nodes.Count; i < l; i++)
                Draw(paths.SafeGet(0), i);
        }

        /// <summary>
        /// Returns the outgoing direction at node i. When the previous node equals the current one,
        /// the direction toward the next node is used; when the next node equals it, the direction
        /// from the previous node is used; neither case reports a turn.
        /// </summary>
        public static EDirection GetDirection(PathContext path, int i, out bool angle, out bool angleRight)
        {
            Node pn = path.path.Nodes.SafeGet(i - 1);
            Node n = path.path.Nodes.SafeGet(i);
            Node nn = path.path.Nodes.SafeGet(i + 1);
            if (pn == n)
            {
                angle = false;
                angleRight = false;
                return n.DirectionToNotAligned(nn);
            }
            else if (n == nn)
            {
                angle = false;
                angleRight = false;
                return n.DirectionFromNotAligned(pn);
            }
            EDirection direction = n.DirectionToNotAligned(nn);
            EDirection previousDirection = n.DirectionFromNotAligned(pn);
            // A turn is any change between the incoming and outgoing directions. angleRight starts
            // as "outgoing is incoming rotated clockwise" and is inverted when coming in along
            // North or South; for example, incoming North with a clockwise turn gives angleRight
            // false.
            angle = previousDirection != direction;
            angleRight = previousDirection.RotateClockwise() == direction;
            if (previousDirection == EDirection.North || previousDirection == EDirection.South)
                angleRight = !angleRight;
            return direction;
        }
        /// <summary>
        /// Reports both directions at node i. A None incoming direction is treated as going
        /// straight, and a None outgoing direction never counts as a turn.
        /// </summary>
        public static bool TryGetAngle(PathContext path, int i, out EDirection direction, out EDirection previousDirection)
        {
            Node pn = path.path.Nodes.SafeGet(i - 1);
            Node n = path.path.Nodes.SafeGet(i);
            Node nn = path.path.Nodes.SafeGet(i + 1);
            direction = n.DirectionToNotAligned(nn);
            previousDirection = n.DirectionFromNotAligned(pn);
            if (previousDirection == EDirection.None)
                previousDirection = direction;
            return previousDirection != direction && direction != EDirection.None;
        }

        /// <summary>
        /// WaitForCompletion blocks until the Addressables load finishes, so Table is ready before
        /// the first draw. Any table loaded earlier is released first.
        /// </summary>
        private void LoadTable()
        {
            ReleaseTable();
            _tableLoadOperation = CharacterAnimationsTable.LoadAsync("arrow");
            _table = _tableLoadOperation.WaitForCompletion();
        }
        /// <summary>
        /// The handle is released only when a table was obtained, and nulling _table keeps a second
        /// call from releasing it again.
        /// </summary>
        private void ReleaseTable()
        {
            if (_table != null)
            {
                Addressables.Release(_tableLoadOperation);
                _table = null;
            }
        }
        private void Draw(PathContext path, int i)
        {

            // Jump agent
            bool jumpOver = path.HasJumpOver(i, out int from, out int to);

            // get angles
            EDirection d = GetDirection(path, i, out bool angle, out bool angleRight);
            if (jumpOver)
            {
                // A node covered by a jump-over gets only the two-part jump animation.
                JumpOver(path, i, from, to, d);
                return;
            }

            // Get agent directions
            bool alt = path.HasVerticalJumpTo(i);
            // At a vertical jump the Alt variant is kept only when the node's elevation differs
            // from the previous node's; at index 0 the flag stays as reported.
            if (alt && i > 0)
                alt = path.path.Nodes[i].ElevationDeltaFrom(path.path.Nodes[i - 1]) != 0;

            // These flags look one node ahead: if the next node starts a jump-over, no extra arrow
            // is added here; otherwise a horizontal or vertical jump from the next node adds a
            // second arrow sprite.
            bool arrow = path.HasJumpOver(i + 1, out _, out _);
            bool arrowAlt = !arrow && path.HasHorizontalOrVerticalJump((i + 1));

            bool tip = i == 0 || i == path.path.Nodes.Count - 1;

            // play anim
            PlayAnim(path, i, angle, angleRight, arrow: false, alt, tip, d);
            if (arrowAlt)
                PlayAnim(path, i, false, false, arrow: true, false, false, d);
        }

        /// <summary>
        /// Builds the name from parts: angle takes priority over arrow, and arrow over tip or line,
        /// then Alt is appended, then for arrows a suffix taken from the elevation change to the
        /// next node. For example, an arrow with delta -2 gives "arrow_down2", and a straight
        /// middle node at i 5 with Cost 4 gives "line_surge".
        /// </summary>
        private string GetAnim(PathContext path, int i, bool angle, bool angleRight, bool arrow, bool alt, bool tip)
        {
            string animationName = string.Empty;
            if (angle)
            {
                animationName = "angle";
                animationName += angleRight ? "Right" : "Left";
            }
            else if (arrow)
            {
                animationName = "arrow";
            }
            else
            {
                animationName += tip ? "tip" : "line";
            }
            if (alt)
                animationName += "Alt";
            if (arrow)
            {
                animationName += "_";
                Node n = path.path.Nodes.SafeGet(i);
                Node nn = path.path.Nodes.SafeGet(i + 1);
                int delta = n.ElevationDeltaTo(nn);
                bool down = delta < 0;
                animationName += down ? "down" : "up";
                if (!angle)
                    animationName += Mathf.Abs(delta) <= 1 ? "1" : "2";
            }
            // Indices past the path's cost get the surge variant; for example, Cost 3 marks
            // indices 4 and above.
            if (i > path.Cost)
                animationName += "_surge";
            return animationName;
        }
        private void PlayAnim(PathContext path, int i, bool angle, bool angleRight, bool arrow, bool alt, bool tip, EDirection direction)
        {
            string animationName = GetAnim(path, i, angle, angleRight, arrow, alt, tip);
            PlayAnim(path, i, animationName, tip, direction);
        }
        /// <summary>
        /// Uses the last oriented animation whose orientation matches the direction, or the first
        /// one listed if none match. A missing animation or an empty sprite list draws nothing.
        /// </summary>
        private void PlayAnim(PathContext path, int i, string animName, bool tip, EDirection direction)
        {
            bool flip = CharacterInstanceView.GetFlip(direction);
            string orientation = CharacterInstanceView.GetOrientation(direction);
            MsAnimation anim = Table.GetAnim(animName);
            OrientedMsAnimation orientedAnim = null;
            if (anim == null) return;
            foreach (OrientedMsAnimation oAnim in anim.OrientedAnims)
                if (orientedAnim == null || oAnim.Orientation == orientation)
                    orientedAnim = oAnim;
            if (orientedAnim == null || orientedAnim.Sprites.IsNullOrEmpty())
                return;

            // When Back is wanted but only another orientation is available, the sprite is flipped
            // vertically instead.
            bool flipY = orientation == "Back" && orientedAnim.Orientation != "Back";
            // A tip at any index other than 0 is mirrored on both axes relative to the start tip.
            if (tip && i > 0)
            {
                flip = !flip;
                flipY = !flipY;
            }
            TryDrawSprite(path, i, orientedAnim, flip, flipY);
        }

        /// <summary>
        /// Only the first frame of the oriented animation is drawn, as a static sprite.
        /// </summary>
        private void TryDrawSprite(PathContext path, int i, OrientedMsAnimation candidate, bool flipX, bool flipY)
        {
            Color color = _hasColorOverride ? _overridenColor : Color.white;
            bool shouldDraw = true;
            Node node = path.path.Nodes[i];
            Sprite sprite = candidate.Sprites[0];
            // Under an override, a sprite already listed for this node is skipped, so overlapping
            // paths do not stack the same sprite.
            if (_signs != null)
            {
                if (!_signs.Dictionary.TryGetValue(node, out PoolableList<Sprite> sprites))
                {
                    sprites = PoolableList<Sprite>.Pool();
                    _signs.Dictionary[node] = sprites;
                }

                if (sprites.List.Contains(sprite))
                    shouldDraw = false;
                else
                    sprites.List.Add(sprite);
            }
            if (shouldDraw) Draw(node, sprite, flipX, flipY, color, null);
        }
        private void JumpOver(PathContext path, int i, int from, int to, EDirection direction)
        {
            Node nFrom = path.path.Nodes.SafeGet(from);
            Node nTo = path.path.Nodes.SafeGet(to);
            int delta = nFrom.ElevationDeltaTo(nTo);
            // A jump to a lower or equal elevation uses the "hop_" names and a rise uses
            // "longJump_"; both parts are drawn on the same node.
            string part1Name = (delta <= 0) ? "hop_" : "longJump_";
            string part2Name = part1Name;
            part1Name += "part1";
            part2Name += "part2";
            if (i > path.Cost)
            {
                part1Name += "_surge";
                part2Name += "_surge";
            }

            // Dislocate
            bool flip = false;
            Node n = path.path.Nodes[i];
            int oVOffset = n.VerticalOffset;
            // For a level jump, the node's vertical offset is shifted by the z difference from the
            // jump's start node and both parts are flipped; for example, a start at z 3 over a
            // node at z 1 adds 2. The node belongs to the graph, so the offset is restored below.
            if (delta == 0)
            {
                flip = true;
                int offset = path.path.Nodes[from].Coordinates.z - n.Coordinates.z;
                n.SetVerticalOffset(n.VerticalOffset + offset);
            }
            // For hops and level jumps, West and South are reversed.
            if (delta <= 0)
            {
                if (direction == EDirection.West || direction == EDirection.South)
                    direction = direction.Reverse();
            }
            // flip is passed as PlayAnim's tip argument, so a level jump on any node past index 0
            // is also mirrored on both axes.
            PlayAnim(path, i, part1Name, flip, direction);
            PlayAnim(path, i, part2Name, flip, direction);

            // Set back the vertical offset
            if (n.VerticalOffset != oVOffset)
                n.SetVerticalOffset(oVOffset);
        }
    }
}
