/*
 * Shows a translucent copy of each moving unit at the end of its path. Each unit keeps one pooled
 * PreviewContext that holds a view taken from the pooler. A setup coroutine loads the unit's or
 * vehicle's sheet and any animation override, then places the copy on the target node. A later
 * draw with the same unit, override and vehicle only moves, turns and tints the copy. Clearing
 * frees every pooled view and context.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Sirenix.Utilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class PathTargetPreview : BasePathView
    {
        [SerializeField] private GeyserPathPostProcessor _geyserPathProcessor;
        [SerializeField] private UnitViewPooler _viewPooler;
        [SerializeField] private float _alpha = 0.5f;
        
        private Dictionary<CharacterInstance, PreviewContext> _previews;
        /// <summary>
        /// Created on first use with room for ten units; keyed by unit, so repeated draws reuse the
        /// same preview.
        /// </summary>
        private Dictionary<CharacterInstance, PreviewContext> Previews => _previews ?? (_previews = new Dictionary<CharacterInstance, PreviewContext>(10));

        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (var path in paths) DrawPath(path);
        }

        protected override void OnClear()
        {
            _viewPooler.FreeAll();
            Previews.FreeValuesAndClear();
        }

        private void DrawPath(PathContext path)
        {
            CharacterInstance unit = path?.Owner;
            // No preview is made for missing or dead units, for paths without a target, or when
            // the unit already stands on the target.
            if(unit.IsNull() || !unit.Alive || path == null || path.Target == null || unit.CurrentNode == path.Target) return;
            string animOverride = GetAnimOverride(path, unit);
            EDirection direction = path.GetFinalDirection();
            if (!Previews.TryGetValue(unit, out var preview))
            {
                preview = Tools.StaticPooler<PreviewContext>.Get();
                Previews[unit] = preview;
                preview.preview = _viewPooler.Get();
            }

            if (preview.NeedsSetUp(unit, animOverride))
            {
                // A setup still running for old settings is stopped before the new one starts, so
                // two setups never write to one view at once.
                preview.setupRoutine.SafeStopIfRunning();
                preview.setupRoutine = CoroutineHelper.StartCoroutine(SetUp(preview, path.Target, direction, unit, animOverride));
            }
            else
            {
                // With unchanged settings, sheet loading is skipped and the copy is only placed
                // and tinted.
                PlayAnim(preview, path.Target, direction);
            }
        }

        private IEnumerator SetUp(PreviewContext preview, Node target, EDirection direction, CharacterInstance unit, string animOverride)
        {
            preview.unit = unit;
            preview.vehicle = unit?.Vehicle;
            preview.animationOverride = animOverride;
            var view = preview.preview;
            if (preview.vehicle != null)
            {
                var sheet = preview.vehicle.Sheet;
                // A vehicle sheet without a suffix loads whole. With a suffix, the unit's prefix
                // is combined with the vehicle's suffix and prefix as an animation override.
                if(sheet.Suffix.IsNullOrEmpty()) yield return view.SetSheet(sheet);
                else yield return view.OverrideAnimation(unit?.Sheet?.Prefix, sheet.Suffix, direction, sheet.Prefix);
            }
            else
            {
                yield return view.SetSheet(unit.Sheet, direction, null, true);
                // An empty override clears any override left on this pooled view from an earlier
                // use.
                if (!animOverride.IsNullOrEmpty()) yield return view.OverrideAnimation(unit.Sheet.Prefix, animOverride, direction);
                else view.ClearAnimationOverride(direction);
                preview.weapon = unit.View.Weapon;
                preview.weaponVariant = unit.View.WeaponVariant;
            }
            
            // The view is shown only after all sheet loading has finished.
            view.SafeSetGameobjectActive(true);
            PlayAnim(preview, target, direction);
        }
        private void PlayAnim(PreviewContext preview, Node target, EDirection direction)
        {
            // Nothing is placed until a setup has assigned the unit.
            if (preview.unit == null) return;
            var view = preview.preview;
            view.SetWeapon(preview.weapon, preview.weaponVariant);
            view.transform.position = target.ElevatedPosition;
            if (view.CurrentDirection != direction) view.ResetDirection(direction);
            // The copy is tinted white at _alpha, 0.5 by default, so it reads as a ghost of the
            // unit.
            view.ForceSetColor(Color.white.SetAlpha(_alpha));
            view.SetNode(target, true);
        }

        private string GetAnimOverride(PathContext pathContext, CharacterInstance unit)
        {
            string animOverride = unit.View.OverridenAnimationSuffix;
            // A geyser attack along the path that transforms the unit replaces the override with
            // the post-processor's status suffix; the attack is disposed either way.
            if (_geyserPathProcessor.TryComputeAttack(pathContext, out var attack, out _))
            {
                if (_geyserPathProcessor.IsTransformedByAttack(unit, attack))
                {
                    animOverride = _geyserPathProcessor.StatusAnimationSuffix;
                }
                attack.Dispose();
            }

            return animOverride;
        }

        private class PreviewContext : IPoolable
        {
            public CharacterInstance unit;
            public CharacterInstanceView preview;
            public VehicleInstance vehicle;
            public string animationOverride;
            public string weapon;
            public string weaponVariant;
            public WaitForRentetorCoroutine setupRoutine;
            
            public bool NeedsSetUp(CharacterInstance character, string animOverride)
            {
                // A change of unit, override or vehicle means the loaded sheet no longer matches,
                // so setup must run again.
                if (character != unit || animOverride != animationOverride || character.Vehicle != vehicle) return true;
                return false;
            }

            public void Prepare()
            {
            }
            
            public void ResetElement()
            {
                // Stops any setup and makes the view fully transparent before dropping every
                // reference.
                setupRoutine.SafeStopIfRunning();
                preview.ForceSetColor(Color.clear);
                unit = null;
                preview = null;
                vehicle = null;
                animationOverride = null;
                weapon = null;
                weaponVariant = null;
                setupRoutine = null;
            }
        }
    }
}
