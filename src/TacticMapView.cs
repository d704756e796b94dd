/*
 * Coordinates the tactic map preview layers: general painters, path views, attack views, the
 * damage preview and the special action range. Each Draw method first sets one SDrawContext on all
 * painters, then either draws at once or starts a chained coroutine that does the same work with
 * yields between views, depending on the two async flags. Only one routine is held in
 * DrawAsyncRoutine, and each new draw or clear stops the previous one so that stale work cannot
 * overwrite newer previews. Blocking clears everything and stops FetchAndDraw from repainting.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.Serialization;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/View/TacticMapView")]
    internal class TacticMapView : MonoBehaviour
    {
        //=====Fields=====
        [SerializeField] private NodeListValue[] _excludes;
        [SerializeField] private SubGraphPainter[] _painters;
        [SerializeField] private BasePathView[] _paths;
        [SerializeField] private AttackView[] _attacks;
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private PathContextReference _currentPathReference;
        [SerializeField] private PathContextReference _playerPathReference;
        [SerializeField] private SpecialActionRangeView _specialAction;

        /// <summary>
        /// _drawAsync governs the painter pass in FetchAndDraw; _drawPreviewsAsync governs the
        /// path, attack and special action previews and the painter pass chained after them.
        /// </summary>
        [SerializeField] private Values.BoolValueRef _drawAsync;
        [SerializeField] private Values.BoolValueRef _drawPreviewsAsync;
        [NonSerialized] private bool _blocked;
        /// <summary>
        /// Previews built for the selected interactible are kept here and disposed at the start of
        /// the next interactible draw.
        /// </summary>
        private PathContext _interactPreviewPath;
        private AttackContext _interactPreviewAttack;

        private List<SBlockViewScope> _blockScopes;

        //=====Properties=====
        private List<SBlockViewScope> BlockScopes => _blockScopes ?? (_blockScopes = new List<SBlockViewScope>(5));
        /// <summary>
        /// The view stays blocked while the flag is set or any scope is registered, so releasing
        /// one of several scopes keeps it blocked.
        /// </summary>
        private bool IsBlocked => _blocked || !BlockScopes.IsNullOrEmpty();
        private WaitForRentetorCoroutine DrawAsyncRoutine { get; set; }
        internal AttackDamagePreview DamagePreview => _attackPreview;


        //=====Methods=====
        void OnDestroy()
        {
            // Clear runs first because it still uses the referenced views; only afterwards are the
            // array slots and references set to null.
            this.Clear();
            System.Array.Clear(_excludes, 0, _excludes.Length);
            System.Array.Clear(_painters, 0, _painters.Length);
            System.Array.Clear(_paths, 0, _paths.Length);
            System.Array.Clear(_attacks, 0, _attacks.Length);

            _attackPreview = null;
            _currentPathReference = null;
            _playerPathReference = null;
            _specialAction = null;
        }

        internal void Block(bool blocked)
        {
            // Both blocking and unblocking wipe all previews and stop any running routine; nothing
            // is redrawn here.
            _blocked = blocked;
            ClearAll();
        }

        internal void Block(bool blocked, SBlockViewScope scope)
        {
            // Scopes compare by their view field, as structs use field-wise equality, so Remove
            // drops one matching entry and nested scopes on one view behave like a counter.
            if (blocked) BlockScopes.Add(scope);
            else BlockScopes.Remove(scope);
            this.Block(blocked);
        }

        internal void Clear()
        {
            ClearAll();
            // After wiping, the painters get one pass with no node in the idle context, which
            // FetchAndDraw skips while the view is blocked.
            FetchAndDraw(null, SDrawContext.Null);
        }

        internal void ClearAll()
        {
            ClearMiscs();
            ClearPaths();
            ClearAttacks();
            ClearExcludes();
            _attackPreview.Clear();
            _specialAction.Clear();
            _currentPathReference.ClearAll();
            StopDrawRoutine();
        }

        internal void Draw(Node node)
        {
            // Only the painters are drawn for the node, in a context equal to SDrawContext.Null;
            // path and attack views are not cleared, and SetContext is not called.
            _attackPreview.Clear();
            ClearExcludes();
            FetchAndDraw(node, new SDrawContext(false, false, false, true));
        }

        internal void Draw(Node target, PathContext path, bool requiresCanWalk)
        {
            _attackPreview.Clear();
            ClearExcludes();

            SetContext(SDrawContext.BasePath);
            // In async mode the path draw and the painter pass run in one stoppable routine, in
            // the same order as the synchronous branch.
            if (_drawPreviewsAsync.GetValue)
            {
                StopDrawRoutine();
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(DrawPathAsync(path, requiresCanWalk, true).Append(DrawAsync(target, SDrawContext.BasePath)).ForeachTime(0.033f));
            }
            else
            {
                DrawPath(path, requiresCanWalk, true);
                FetchAndDraw(target, SDrawContext.BasePath);
            }
        }

        internal void Draw(Node target, AttackContext attack, bool clearAttackPreview = true)
        {
            // Unlike the path overload, excludes are not cleared up front; DrawAttack clears them
            // only when an attack view needs a full redraw.
            SetContext(SDrawContext.BaseAttack);
            if (_drawPreviewsAsync.GetValue)
            {
                StopDrawRoutine();
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(DrawAttackAsync(target, attack, clearAttackPreview).Append(DrawAsync(target, SDrawContext.BaseAttack)).ForeachTime(0.033f));
            }
            else
            {
                DrawAttack(target, attack, clearAttackPreview);
                FetchAndDraw(target, SDrawContext.BaseAttack);
            }
        }

        internal void Draw(Node target, Props.InteractibleContext interactibleContext)
        {
            // With a target, it is interactible when it is among the valid targets; with a null
            // target, it is interactible only when there are no valid targets at all (null or
            // empty).
            bool isInteractible = target != null ? interactibleContext.ValidTargets.Contains(target) : interactibleContext.ValidTargets.IsNullOrEmpty();

            // The previous previews are disposed before new ones are requested, so at most one
            // path preview and one attack preview are alive.
            _interactPreviewPath?.Dispose();
            _interactPreviewPath = null;
            _interactPreviewAttack?.Dispose();
            _interactPreviewAttack = null;

            interactibleContext.DrawingAttack = false;
            // If the target is not interactible, or the selected node has neither provider, the
            // view falls back to clearing paths and attacks and drawing the painters for the
            // target.
            if (isInteractible && TryDrawInteractible(target, interactibleContext))
                return;

            ClearPaths();
            ClearAttacks();
            Draw(target);
        }

        private bool TryDrawInteractible(Node target, Props.InteractibleContext interactibleContext)
        {
            // The path provider wins; the attack provider is queried only when the selected node
            // has no path provider.
            return TryDrawInteractiblePath(target, interactibleContext) || TryDrawInteractibleAttack(target, interactibleContext);
        }

        private bool TryDrawInteractiblePath(Node target, Props.InteractibleContext interactibleContext)
        {
            if (interactibleContext.TacticMap.TryFindPropModuleGeneric(interactibleContext.SelectedNode, out Props.IInteractiblePathProvider interactible))
            {
                _interactPreviewPath = interactible.GetPathPreview(interactibleContext, target);
                // A null or zero-distance preview draws nothing, yet the method still returns
                // true, so both the attack provider and the fallback clear are skipped. The walk
                // check is off, so a preview is shown even if its owner could not walk it.
                if (_interactPreviewPath?.Distance > 0)
                    Draw(target, _interactPreviewPath, false);

                return true;
            }
            return false;
        }

        private bool TryDrawInteractibleAttack(Node target, Props.InteractibleContext interactibleContext)
        {
            if (interactibleContext.TacticMap.TryFindPropModuleGeneric(interactibleContext.SelectedNode, out Props.IInteractibleAttackProvider interactible))
            {
                // The attack context is kept until the next interaction preview, so an async
                // preview routine can still use it.
                _interactPreviewAttack = interactible.GetAttackPreview(interactibleContext, target);
                AttackContext attack = _interactPreviewAttack;
                {
                    if (attack != null)
                    {
                        // This flags the context as showing an attack; the caller reset it
                        // beforehand, so it stays false for path previews and fallbacks.
                        interactibleContext.DrawingAttack = true;
                        Draw(target, attack);
                        return true;
                    }
                }
            }
            return false;
        }

        internal void DrawSpecialActionRange(List<Node> range, List<Node> validTargets)
        {
            // ClearAll also stops any routine, so the range is drawn synchronously into a fully
            // cleared view before the painter pass.
            ClearAll();
            SetContext(SDrawContext.SpecialAction);
            _specialAction.Draw(range, validTargets);
            FetchAndDraw(null, SDrawContext.SpecialAction);
        }

        internal void DrawSpecialActionPath(SAContext context, PathContext path)
        {
            // Only paths are cleared. The range is redrawn from the context each time, and the
            // path is previewed without the walk check and without becoming the current path.
            ClearPaths();
            SetContext(SDrawContext.SpecialActionPath);
            _specialAction.Draw(context.range, context.validTargets);
            if (_drawPreviewsAsync.GetValue)
            {
                StopDrawRoutine();
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(DrawPathAsync(path, false, false).Append(DrawAsync(context.targetNode, SDrawContext.SpecialActionPath)).ForeachTime(0.033f));
            }
            else
            {
                DrawPath(path, false, false);
                FetchAndDraw(context.targetNode, SDrawContext.SpecialActionPath);
            }
        }

        internal void DrawSpecialActionPaths(SAContext context, List<PathContext> paths)
        {
            ClearPaths();
            SetContext(SDrawContext.SpecialActionPath);
            _specialAction.Draw(context.range, context.validTargets);

            if (_drawPreviewsAsync.GetValue)
            {
                StopDrawRoutine();
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(DrawPathsAsync(paths).Append(DrawAsync(context.targetNode, SDrawContext.SpecialActionPath)).ForeachTime(0.033f));
            }
            else
            {
                // Null paths are skipped; each remaining path is previewed in turn, and every path
                // view redraws from the pooled paths after each one.
                foreach (PathContext path in paths)
                {
                    if (path != null)
                    {
                        DrawPath(path, false, false);
                    }
                }

                FetchAndDraw(context.targetNode, SDrawContext.SpecialActionPath);
            }
        }



        internal void DrawSpecialActionAttack(Node target, AttackContext attack, bool clearAttackPreview)
        {
            // The preset carries the same flag as clearAttackPreview, so the painters and
            // DrawAttack agree on whether the damage preview is wiped.
            SDrawContext context = clearAttackPreview ? SDrawContext.SpecialActionAttack : SDrawContext.SpecialActionAttackNoClear;
            SetContext(context);
            if (_drawPreviewsAsync.GetValue)
            {
                StopDrawRoutine();
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(DrawAttackAsync(target, attack, clearAttackPreview).Append(DrawAsync(target, context)).ForeachTime(0.033f));
            }
            else
            {
                DrawAttack(target, attack, clearAttackPreview);
                FetchAndDraw(target, context);
            }
        }

        private void FetchAndDraw(Node node, SDrawContext context)
        {
            // The previous routine is stopped even when the view is blocked, so a blocked view
            // ends with no pending draw.
            StopDrawRoutine();
            if (IsBlocked) return;
            if (_drawAsync.GetValue)
            {
                DrawAsyncRoutine = CoroutineHelper.StartCoroutine(FetchAndDrawAsync(node, context));
            }
            else
            {
                for (int i = 0; i < _painters.Length; i++)
                {
                    _painters[i].TryFetchAndDraw(node, context);
                }
            }
        }

        private void DrawPath(PathContext path, bool requiresCanWalk, bool setObject)
        {
            // With requiresCanWalk, a path whose owner is missing or cannot walk it becomes null,
            // so an empty path is set or previewed instead of an unwalkable one.
            if (path is { } && requiresCanWalk)
            {
                if (path.Owner.IsNull() || !path.Owner.CanWalk(path))
                    path = null;
            }

            // With setObject, the path becomes the current one and its change callback is raised;
            // otherwise it is only previewed, on both the current and the player reference.
            if (setObject)
            {
                _currentPathReference.SetObject(path);
                _currentPathReference.CallOnPathChange();
            }
            else
            {
                _currentPathReference.Preview(path);
                _playerPathReference.Preview(path);
            }

            // The pooled list is handed to every path view and returned to the pool when the using
            // block ends, so views cannot rely on it afterwards.
            using (_currentPathReference.PoolPaths(out List<PathContext> paths))
            {
                for (int i = 0; i < _paths.Length; i++)
                {
                    _paths[i].Draw(paths);
                }
            }
        }

        private void DrawAttack(Node target, AttackContext attack, bool clearAttackPreview)
        {
            if (clearAttackPreview)
                _attackPreview.Clear();

            // When any attack view needs a redraw, excludes are cleared and every view drops its
            // used node before all views draw the new attack; the damage preview updates last.
            if (ClearUsedNodes(attack))
            {
                for (int i = 0; i < _attacks.Length; i++)
                {
                    _attacks[i].ClearUsedNode();
                }
            }

            for (int i = 0; i < _attacks.Length; i++)
            {
                _attacks[i].Draw(attack);
            }
            _attackPreview.Preview(attack);
        }

        private bool ClearUsedNodes(AttackContext attack)
        {
            for (int i = 0; i < _attacks.Length; i++)
            {
                // The loop stops at the first view that needs a redraw, and later views are not
                // asked; clearing excludes happens here, before true is returned.
                if (_attacks[i].RequiresRedraw(attack))
                {
                    ClearExcludes();
                    return true;
                }
            }
            return false;
        }

        private void SetContext(SDrawContext context)
        {
            // Painters, path views and attack views are gathered into one pooled list so that each
            // receives the context; the list goes back to the pool when the using block ends.
            using (PoolAllPainters(out List<SubGraphPainter> allPainters))
            {
                for (int i = 0; i < allPainters.Count; i++)
                {
                    allPainters[i].SetContext(context);
                }
            }
        }

        private PoolableList<SubGraphPainter> PoolAllPainters(out List<SubGraphPainter> allPainters)
        {
            PoolableList<SubGraphPainter> all = PoolableList<SubGraphPainter>.Pool(out allPainters);
            allPainters.AddRangeNotNullNoDuplicate(_painters);
            allPainters.AddRangeNotNullNoDuplicate(_paths);
            allPainters.AddRangeNotNullNoDuplicate(_attacks);
            return all;
        }

        private void StopDrawRoutine()
        {
            DrawAsyncRoutine.SafeStopIfRunning();
            DrawAsyncRoutine = null;
        }

        private IEnumerator FetchAndDrawAsync(Node node, SDrawContext context)
        {
            yield return DrawAsync(node, context).ForeachTime(0.033f);
        }

        private IEnumerator DrawAsync(Node node, SDrawContext context)
        {
            for (int i = 0; i < _painters.Length; i++)
            {
                _painters[i]?.TryFetchAndDraw(node, context);
                yield return null;
            }
        }

        /// <summary>
        /// This follows the same steps as DrawPath, but yields once after updating the references
        /// and once after each path view; the pooled list stays borrowed across these yields.
        /// </summary>
        private IEnumerator DrawPathAsync(PathContext path, bool requiresCanWalk, bool setObject)
        {
            if (path is { } && requiresCanWalk)
            {
                if (path.Owner.IsNull() || !path.Owner.CanWalk(path))
                    path = null;
            }

            if (setObject)
            {
                _currentPathReference.SetObject(path);
                _currentPathReference.CallOnPathChange();
            }
            else
            {
                _currentPathReference.Preview(path);
                _playerPathReference.Preview(path);
            }

            yield return null;

            using (_currentPathReference.PoolPaths(out List<PathContext> paths))
            {
                for (int i = 0; i < _paths.Length; i++)
                {
                    _paths[i].Draw(paths);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each non-null path is previewed in order by yielding its DrawPathAsync routine.
        /// </summary>
        private IEnumerator DrawPathsAsync(List<PathContext> paths)
        {
            foreach (PathContext path in paths)
            {
                if (path != null)
                {
                    yield return DrawPathAsync(path, false, false);
                }
            }
        }

        /// <summary>
        /// This mirrors DrawAttack, yielding after each attack view and once more before the damage
        /// preview is updated.
        /// </summary>
        private IEnumerator DrawAttackAsync(Node target, AttackContext attack, bool clearAttackPreview)
        {
            if (clearAttackPreview)
                _attackPreview.Clear();

            if (ClearUsedNodes(attack))
            {
                for (int i = 0; i < _attacks.Length; i++)
                {
                    _attacks[i].ClearUsedNode();
                }
            }

            for (int i = 0; i < _attacks.Length; i++)
            {
                _attacks[i].Draw(attack);
                yield return null;
            }
            yield return null;
            _attackPreview.Preview(attack);
        }

        private void ClearExcludes()
        {
            for (int i = 0; i < _excludes.Length; i++)
            {
                if (_excludes[i].Count > 0)
                    _excludes[i].Clear();
            }
        }

        private void ClearPaths()
        {
            for (int i = 0; i < _paths.Length; i++)
            {
                _paths[i].Clear();
            }
        }

        private void ClearAttacks()
        {
            for (int i = 0; i < _attacks.Length; i++)
            {
                _attacks[i].Clear();
            }
        }

        private void ClearMiscs()
        {
            for (int i = 0; i < _painters.Length; i++)
            {
                _painters[i].Clear();
            }
        }
    }

    /// <summary>
    /// Blocks a view for its own lifetime: construction registers the block and Dispose releases
    /// it, pairing with a using statement. A default instance has no view, so its Dispose does
    /// nothing.
    /// </summary>
    internal struct SBlockViewScope : IDisposable
    {
        private TacticMapView View { get; set; }
        public SBlockViewScope(TacticMapView view)
        {
            View = view;
            if (view.IsNotNull())
                view.Block(true, this);
        }

        public void Dispose()
        {
            if (View.IsNotNull())
                View.Block(false, this);
        }
    }
}
