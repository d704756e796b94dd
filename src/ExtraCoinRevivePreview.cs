/*
 * Draws a translucent copy of a unit on the targeted node to preview a special action. The unit
 * comes from a configured reference or, when that is empty, from the context's character target.
 * Loading the copy's sheets is asynchronous, so the unit, its vehicle and its override prefix are
 * cached. The copy is rebuilt in a coroutine only when one of these changes; otherwise each draw
 * just moves and recolors it.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class ExtraCoinRevivePreview : SpecialActionPreview
    {
        [SerializeField]
        protected CharacterInstanceView _view;
        [SerializeField]
        private CharacterInstanceReference _extraCoinTarget;
        [SerializeField]
        private float _alpha = 0.5f;

        private CharacterInstance _unit;
        private VehicleInstance _vehicle;
        private string _overridenAnimationPrefix;
        private WaitForRentetorCoroutine _routine;

        /// <summary>
        /// Drawing needs both a unit to copy and a target node to place it on.
        /// </summary>
        protected override bool ExtraCheck(SAContext context, Node target, List<Node> validTargets)
        {
            return GetTarget(context).IsNotNull() && context.targetNode is not null;
        }

        protected override void OnDrawSpecialAction(SAContext context, Node target, List<Node> validTargets)
        {
            CharacterInstance unit = GetTarget(context);
            // A change of unit, vehicle or override prefix makes the loaded sheets stale; the
            // earlier setup is stopped first so two routines never write the same view.
            if (_unit != unit || unit.Vehicle != _vehicle || _overridenAnimationPrefix != unit.View.OverridenAnimationPrefix)
            {
                _routine.SafeStopIfRunning();
                _routine = CoroutineHelper.StartCoroutine(SetUp(context, unit));
            }
            else
            {
                PlayAnim(context);
            }
        }

        protected override void OnClear()
        {
            _view.ForceSetColor(Color.clear);
        }

        private IEnumerator SetUp(SAContext context, CharacterInstance unit)
        {
            // The cache is filled before the first yield, so a redraw that comes while sheets
            // still load goes to PlayAnim instead of restarting setup.
            _unit = unit;
            _vehicle = unit.Vehicle;
            _overridenAnimationPrefix =  _unit.View.OverridenAnimationPrefix;
            EDirection direction = unit.CurrentDirection;

            if (_vehicle != null)
            {
                // A vehicle sheet without a suffix replaces the whole sheet; with a suffix, the
                // unit's prefix is joined to the vehicle's suffix and prefix through an animation
                // override.
                if (_vehicle.Sheet.Suffix.IsNullOrEmpty())
                {
                    yield return _view.SetSheet(_vehicle.Sheet);
                }
                else
                {
                    yield return _view.OverrideAnimation(_unit?.Sheet?.Prefix, _vehicle.Sheet.Suffix, direction, _vehicle.Sheet.Prefix); ;
                }
            }
            else
            {
                yield return _view.SetSheet(unit.Sheet, direction);

                // Without a vehicle, the unit's own override prefix is applied again after its
                // sheet, so the copy matches how the unit looks now.
                if (!unit.View.OverridenAnimationPrefix.IsNullOrEmpty())
                {
                    yield return _view.OverrideAnimation(unit.View.OverridenAnimationPrefix, unit.View.OverridenAnimationSuffix, direction);
                }
            }

            PlayAnim(context);
        }

        private void PlayAnim(SAContext context)
        {
            if (_unit == null)
            {
                return;
            }

            EDirection direction = _unit.CurrentDirection;
            // A unit in a vehicle shows no weapon, so both weapon strings become null.
            WeaponInstance weapon = _vehicle != null ? null : _unit.EquippedWeapon;
            string weaponSuffix = weapon?.Sheet?.EquippedWeaponSystemSuffix;
            string variantPrefix = weapon?.Sheet?.VariantPrefix;

            _view.SetWeapon(weaponSuffix, variantPrefix);

            if (context.targetNode != null)
            {
                _view.transform.position = context.targetNode.ElevatedPosition;
            }

            _view.ResetDirection(direction);
            // The default alpha of 0.5 makes the copy half transparent; OnClear hides it with a
            // fully clear color.
            _view.ForceSetColor(Color.white.SetAlpha(_alpha));
        }

        private CharacterInstance GetTarget(SAContext context)
        {
            return _extraCoinTarget.SafeGetObject() ?? context.characterTarget;
        }
    }
}
