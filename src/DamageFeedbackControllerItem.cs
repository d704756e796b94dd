/*
 * A pooled label that shows a damage number over a target and animates it. SetDamage starts a
 * fresh number, either from a DamageContext or from an entity and an amount. TryCumulDamage adds
 * later hits on the same target and kind to the displayed total. CumulRoutine plays the cumul
 * animation and HideRoutine plays the exit one. Both share _timer, _startPosition and
 * _flyingDirection, which SetDamage and TryCumulDamage refresh. Text goes either to the TMP text
 * or to the sprite text, depending on _useSpriteText. Sprite-text reveal and hide routines are
 * tracked in Routines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using TMPro;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    internal class DamageFeedbackControllerItem : MonoBehaviour, IPoolable
    {
        [SerializeField]
        private RectTransform _rect;
        [SerializeField]
        private TMP_Text _tmp;
        [SerializeField]
        private SpriteText _spriteText;
        [SerializeField]
        private bool _useSpriteText;

        /// <summary>
        /// Spread in degrees around the attack direction. GetFlyingDirection converts it to
        /// radians.
        /// </summary>
        [SerializeField, Range(0, 90)]
        private float _randomAngle = 30;
        /// <summary>
        /// Noise radius added to the start position. It is passed to NoisePosition.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float _randomStartRadius = 0.3f;
        [SerializeField]
        private ViewOffsetTable _additionalOffset;

        [SerializeField]
        private CurveValueRef _cumulVerticalCurve;
        [SerializeField]
        private CurveValueRef _cumulDistanceCurve;
        [SerializeField]
        private CurveValueRef _cumulScaleCurve;
        [SerializeField]
        private CurveValueRef _verticalCurve;
        [SerializeField]
        private CurveValueRef _distanceCurve;
        [SerializeField]
        private CurveValueRef _scaleCurve;

        /// <summary>
        /// This is null after the entity overload of SetDamage or a reset, which makes
        /// TryCumulDamage refuse to add hits.
        /// </summary>
        private DamageContext _lastDamage = null;
        private int _currentDamage = 0;
        private bool _lastDestructible = false;
        private float _timer = 0;
        private Vector3 _startPosition = Vector3.zero;
        private Vector3 _flyingDirection = Vector3.zero;
        private bool _isPlaying;
        private List<WaitForRentetorCoroutine> _routines;

        private List<WaitForRentetorCoroutine> Routines
        {
            get
            {
                // The list is created lazily on first use, with room for 10 routines.
                return _routines ?? (_routines = new List<WaitForRentetorCoroutine>(10));
            }
        }

        public bool IsPlaying => _isPlaying;


        

        public void SetDamage(DamageContext damage, bool destructible)
        {
            var routines = Routines;
            // Routines from a previous number are stopped so an older sprite-text reveal cannot
            // run on after the new value is set.
            routines.SafeStopIfRunning();
            routines.Clear();

            _timer = 0;
            _lastDamage = damage;
            _currentDamage = GetDamage(damage, destructible);
            _lastDestructible = destructible;

            _startPosition = GetStartPosition(_lastDamage, destructible);
            _flyingDirection = GetFlyingDirection(_lastDamage, destructible);

            

            string text = _currentDamage.ToCulture();

            if (_useSpriteText)
            {
                routines.StartAndAddRoutine(_spriteText.SetTextAsync(text));
            }
            else
            {
                _tmp.SetText(text);
            }

            
        }

        public void SetDamage(SEntity entity, int currentDamage)
        {

            // reset cumul
            var routines = Routines;
            routines.SafeStopIfRunning();
            routines.Clear();

            _timer = 0;
            _lastDamage = null;
            _currentDamage = currentDamage;
            _lastDestructible = false;

            _startPosition = GetStartPosition(entity);
            // A zero direction means the distance curve has no effect, so the number only rises
            // and scales in place.
            _flyingDirection = Vector3.zero; 

            string text = _currentDamage.ToCulture();

            if (_useSpriteText)
            {
                routines.StartAndAddRoutine(_spriteText.SetTextAsync(text));
            }
            else
            {
                _tmp.SetText(text);
            }
        }


        public bool TryCumulDamage(DamageContext damage, bool destructible)
        {
            // Hits are only added to the total when the previous one came from a DamageContext,
            // hit the same target and used the same destructible flag.
            if (_lastDamage == null
                || _lastDamage.CurrentTarget != damage.CurrentTarget
                || _lastDestructible != destructible)
            { return false; }

            _timer = 0;
            _lastDamage = damage;
            // For example, with 12 shown and a new hit computing to 5 after reduction, the label
            // now reads 17.
            _currentDamage += GetDamage(damage, destructible);

            _startPosition = GetStartPosition(_lastDamage, destructible);
            _flyingDirection = GetFlyingDirection(_lastDamage, destructible);

            string text = _currentDamage.ToCulture();

            if (_useSpriteText)
            {
                // Unlike SetDamage, the sprite text is written and shown at once, without starting
                // a routine.
                _spriteText.SetText(text);
                _spriteText.SetVisibleImmediate(true);
            }
            else
            {
                _tmp.SetText(text);
            }


            return true;
        }
        public IEnumerator CumulRoutine()
        {
            // Resetting the timer restarts all three curves from time zero.
            _timer = 0;
            yield return AnimateRoutine(_cumulVerticalCurve.GetValue,
                                _cumulDistanceCurve.GetValue,
                                _cumulScaleCurve.GetValue,
                                _cumulScaleCurve.GetValue.GetDuration());


            // After the motion ends, this waits for any sprite-text routine still running.
            yield return CoroutineHelper.WaitForRoutines(Routines);
        }

        public IEnumerator HideRoutine()
        {
            // HideRoutine has no yield, so this setup runs as soon as it is called. The animation
            // only runs once the returned routine is iterated.
            List<WaitForRentetorCoroutine> routines = Routines;
            routines.SafeStopIfRunning();
            routines.Clear();

            _timer = 0;

            if (_useSpriteText)
            {
                routines.StartAndAddRoutine(_spriteText.HideTextAsync());
            }


            // The sprite-text hide routine runs alongside this animation and is not waited for
            // here.
            return AnimateRoutine(_verticalCurve.GetValue,
                                _distanceCurve.GetValue,
                                _scaleCurve.GetValue,
                                _scaleCurve.GetValue.GetDuration());
        }

        private Vector3 GetStartPosition(DamageContext damage, bool destructible)
        {
            Target target = damage.CurrentTarget;
            // Without an offset table, the position falls back to the world origin before the
            // noise is added.
            Vector3 position = destructible
                ? _additionalOffset?.GetWorldPosition(target.Destructible) ?? Vector3.zero
                : _additionalOffset?.GetWorldPosition(target) ?? Vector3.zero;

            return GetStartPosition(position);
        }

        private Vector3 GetStartPosition(SEntity entity)
        {
            Vector3 position = _additionalOffset?.GetWorldPosition(entity) ?? Vector3.zero;
            return GetStartPosition(position);
        }

        private Vector3 GetStartPosition(Vector3 position)
        {
            return position.NoisePosition(_randomStartRadius);
        }

        private Vector3 GetFlyingDirection(DamageContext damage, bool destructible)
        {
            Node origin = damage.AttackContext.Origin;
            // A destructible hit flies relative to the destructible's node rather than the
            // target's own node.
            Node target = destructible ? damage.CurrentTarget.DestructibleNode : damage.CurrentTarget.GetNode();

            return GetFlyingDirection(origin, target);
        }

        private Vector3 GetFlyingDirection(Node origin, Node node)
        {
            return GetFlyingDirection(origin.Position, node.Position);
        }

        private Vector3 GetFlyingDirection(Vector3 origin, Vector3 target)
        {
            // The direction is normalized before the noise is applied, so distance curve values
            // are in world units along it.
            return (target - origin).normalized.NoiseDirection(Mathf.Deg2Rad * _randomAngle);
        }

        private IEnumerator AnimateRoutine(AnimationCurve verticalCurve,
                                            AnimationCurve distanceCurve,
                                            AnimationCurve scaleCurve,
                                            float duration)
        {
            _isPlaying = true;

            // The timer advances after each frame's yield, so the first frame samples the curves
            // at 0. For example, a 0.5 second curve at 60 frames per second takes about 30 frames.
            while (_timer < duration)
            {
                float height = verticalCurve.Evaluate(_timer); // vertical position
                float distance = distanceCurve.Evaluate(_timer);
                float scale = scaleCurve.Evaluate(_timer);

                Vector3 position = _startPosition + _flyingDirection * distance;
                // The height is added straight up in world space before projecting. The viewport
                // point is then used for both anchors, which pins the label to that screen spot.
                Vector3 viewPoint = CameraUtility.main.WorldToViewportPoint(position + (height * Vector3.up));
                _rect.anchorMin = viewPoint;
                _rect.anchorMax = viewPoint;

                _rect.localScale = scale * Vector3.one;


                yield return null;
                _timer += Time.deltaTime;
            }

            _isPlaying = false;
        }

        /// <summary>
        /// The displayed value is the target's computation of damage done against the context's
        /// damage reduction, using the destructible or character rule.
        /// </summary>
        private int GetDamage(DamageContext damage, bool destructible)
        {
            int damageDone = damage.DamageDone;
            Target target = damage.CurrentTarget;
            return destructible
                ? target.ComputeDestructibleDamage(damageDone, damage.DamageReduction)
                : target.ComputeCharacterDamage(damageDone, damage.DamageReduction);
        }

        /// <summary>
        /// When taken from the pool, the item is cleared the same way as when it is reset.
        /// </summary>
        public void Prepare()
        {
            ResetElement();
        }

        public void ResetElement()
        {
            _lastDamage = null;
            _currentDamage = 0;
            _lastDestructible = false;
            _timer = 0;
            _startPosition = Vector3.zero;
            _flyingDirection = Vector3.zero;
            _isPlaying = false;

            _tmp.SetText(String.Empty);
            // Both text outputs are cleared regardless of _useSpriteText.
            _spriteText.SetText(null);

            _rect.ResetLocalRect();
        }
    }
}
