/*
 * Base for painters that place pooled tile feedback on graph nodes. TryFetchAndDraw takes a target
 * and a draw context, then clears and redraws when the shared exclusion list has changed or the
 * subclass asks for a redraw. Subclasses issue Draw calls in FetchAndDraw and undo their own state
 * in OnClear. Each drawn node is added to the shared exclusion list, so painters sharing that list
 * claim each node once, and Clear hands the claims back. PainterView bundles a single sprite or a
 * sprite sheet with color and flip settings.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public class PainterView
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private List<Sprite> _spritesheet;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _flipX;
        [SerializeField] private bool _flipY;

        public Sprite Sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public List<Sprite> SpriteSheet => _spritesheet ??= new List<Sprite>();

        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        public bool FlipX
        {
            get => _flipX;
            set => _flipX = value;
        }

        public bool FlipY
        {
            get => _flipY;
            set => _flipY = value;
        }

        /// <summary>
        /// Example: with no sprite and a sheet of three frames, the sheet is used; a set sprite
        /// always wins, and an empty sheet never counts.
        /// </summary>
        public bool UseSpriteSheet => _sprite.IsNull() && _spritesheet.IsNullOrEmpty() == false;
    }

    public abstract class SubGraphPainter : MonoBehaviour
    {
        #region Fields

        [SerializeField] private NodeListValue _exclude;
        [SerializeField] private TileFeedbackPooler _pooler;
        /// <summary>
        /// Nodes that this painter added to the exclusion list, so that Clear removes only its own
        /// claims.
        /// </summary>
        private List<Node> _usedNodes;
        /// <summary>
        /// Snapshot of the exclusion list as of the last change check.
        /// </summary>
        private List<Node> _prevExcluded;

        #endregion

        #region Properties

        private List<Node> UsedNodes => _usedNodes ??= new List<Node>(100);
        private List<Node> PrevExcluded => _prevExcluded ??= new List<Node>(100);
        protected Node Target { get; private set; }
        protected SDrawContext Context { get; private set; }

        #endregion
        
        #region Methods

        protected abstract bool NeedsRedraw(Node target);

        internal void Clear()
        {
            // Feedback is freed and claims are released before OnClear runs for subclass cleanup.
            _pooler.FreeAll();
            ClearUsedNode();
            OnClear();
        }

        internal void TryFetchAndDraw(Node target, SDrawContext context)
        {
            Target = target;
            SetContext(context);
            // Target and context are stored before the check, so NeedsRedraw and FetchAndDraw can
            // read them.
            if (ExcludedNodesChanged() || NeedsRedraw(target))
            {
                Clear();
                FetchAndDraw();
            }
        }

        internal virtual void FetchAndDraw() { }

        internal void SetContext(SDrawContext context)
        {
            Context = context;
        }

        internal void Clear(Node node)
        {
            if (node == null) return;
            for (int i = 0; i < _pooler.UsedCount; i++)
            {
                TileFeedback feedback = _pooler.GetUsed(i);
                // Only the first feedback found at the node's coordinates is freed, and the node
                // stays claimed in the exclusion list.
                if (feedback.Coordinates != node.Coordinates) continue;
                _pooler.Free(feedback);
                break;
            }
        }

        protected bool ExcludedNodesChanged()
        {
            bool changed = false;
            // When the list differs, the snapshot is replaced, so the same change is reported only
            // once.
            if (_exclude != null && _exclude.GetValue.Identical(PrevExcluded) == false)
            {
                changed = true;
                PrevExcluded.Clear();
                PrevExcluded.AddRange(_exclude.GetValue);
            }

            return changed;
        }

        protected void Draw(Node node, Color color)
        {
            // A fully transparent color is skipped without claiming the node.
            if (color.a == 0 || TryRequestNode(node) == false) return;
            TileFeedback instance = _pooler.Get();
            instance.transform.position = node.ElevatedPosition;
            instance.SetColor(color);
            instance.SetNode(node);
        }

        protected void Draw(Node node, Sprite sprite)
        {
            Draw(node, sprite, false, false);
        }
        
        protected void Draw(List<Node> nodes, Sprite sprite)
        {
            foreach (Node node in nodes) Draw(node, sprite);
        }

        protected void Draw(Node node, Sprite sprite, bool flipX, bool flipY)
        {
            Draw(node, sprite, flipX, flipY, Color.white);
        }

        protected void Draw(Node node, Sprite sprite, bool flipX, bool flipY, Color color, Material material = null)
        {
            Draw(node, sprite, flipX, flipY, color, Vector3.zero, material);
        }

        protected void Draw(Node node, List<Sprite> sprites, bool flipX, bool flipY, Color color)
        {
            SetUpFeedback(node, null, sprites, flipX, flipY, color, default);
        }

        protected void Draw(Node node, PainterView view)
        {
            if (view == null) return;
            if (view.UseSpriteSheet)
            {
                Draw(node, view.SpriteSheet, view.FlipX, view.FlipY, view.Color);
                return;
            }

            Draw(node, view.Sprite, view.FlipX, view.FlipY, view.Color);
        }

        protected void Draw(List<Node> nodes, PainterView view)
        {
            foreach (Node node in nodes) Draw(node, view);
        }

        protected void Draw(Node node, Sprite sprite, bool flipX, bool flipY, Color color, Vector3 rotation, Material material = null)
        {
            SetUpFeedback(node, sprite, null, flipX, flipY, color, rotation, material);
        }

        private void SetUpFeedback(Node node, Sprite sprite, List<Sprite> spriteSheet, bool flipX, bool flipY, Color color, Vector3 rotation, Material material = null)
        {
            // Because && binds tighter than ||, a call with neither a sprite nor a sheet returns
            // before claiming the node; otherwise a node that is already claimed is skipped.
            if (sprite == null && spriteSheet.IsNullOrEmpty() || TryRequestNode(node) == false) return;
            TileFeedback instance = _pooler.Get();
            instance.transform.position = node.ElevatedPosition;
            instance.transform.localEulerAngles = rotation;
            // A non-empty sheet takes precedence over the single sprite.
            if (spriteSheet.IsNullOrEmpty()) instance.SetSprite(sprite, flipX, flipY);
            else instance.SetSpriteSheet(spriteSheet, flipX, flipY);
            instance.SetColor(color);
            instance.SetNode(node);
            
            // Without a material, this call leaves the feedback's material unchanged.
            if (material.IsNotNull()) instance.SetMaterial(material);
        }

        protected virtual void OnClear()
        {
        }

        protected virtual bool TryRequestNode(Node node)
        {
            // Without an exclusion list, every node is accepted and nothing is recorded, so
            // painters can overlap.
            if (_exclude != null)
            {
                if (_exclude.Contains(node)) return false;
                _exclude.Add(node);
                UsedNodes.Add(node);
            }

            return true;
        }

        internal void ClearUsedNode()
        {
            if (_exclude != null)
            {
                // Only nodes this painter claimed are removed, leaving other painters' claims in
                // place.
                foreach (Node node in UsedNodes) _exclude.Remove(node);
            }

            UsedNodes.Clear();
        }

        private void ForceRedraw()
        {
            Clear();
            FetchAndDraw();
        }

        private void OnDestroy()
        {
            _pooler.Clear();
        }
        #endregion
    }
}
