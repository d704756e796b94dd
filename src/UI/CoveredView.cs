/*
 * Displays a unit's cover damage reduction as a shield flag and a number, and animates changes.
 * SetUp asks CoverComputer for the cover value and compares it with a cache of the last unit id
 * and value. From that it takes one path: nothing if unchanged, a direct set for a new unit, a
 * delayed gain animation when the value rose, a hide animation when it fell to zero or below, or a
 * direct set otherwise. Any running animation is stopped before a new path starts, and the cache
 * is rewritten after the path is chosen.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Values;
using Characteristic = Rentetor.ValleLia.Characteristics.Characteristic;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class CoveredView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CoverComputer _coverComputer;
        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private RentetorText _text;
        [SerializeField] private BoolTarget _isCover;
        [SerializeField] private SpriteListValue _idle;
        [SerializeField] private SpriteListValue _gain;
        [SerializeField] private SpriteListValue _hide;
        [SerializeField] private AnimSprite _shieldIcon;
        [SerializeField] private IntValueRef _delayGlobal;
        [SerializeField] private IntValueRef _delayBeforeSetText;

        /// <summary>
        /// Remembers the last shown unit by UniqueId together with its cover, so SetUp can tell a
        /// new unit apart from a changed value on the same unit.
        /// </summary>
        private readonly struct SCache
        {
            //_variables
            #region Variables
            public readonly string unit;
            public readonly int cover;
            #endregion

            //_constructors
            #region Constructors
            public SCache(CharacterInstance unit, int cover)
            {
                // A null unit stores a null id, the same as a default-constructed cache.
                this.unit = unit?.UniqueId;
                this.cover = cover;
            }
            #endregion

            //_methods
            #region Methods
            public bool Match(CharacterInstance unit, int cover, out bool isGain)
            {
                isGain = false;
                if (unit.IsNull() || unit.UniqueId != this.unit)
                {
                    return false;
                }
                // Example: with 2 cached, a new 3 gives isGain true, while a new 1 or 2 gives
                // false; both still return true because the unit matches.
                isGain = cover > this.cover;
                return true;
            }

            public bool IsMatch(CharacterInstance unit, int cover)
            {
                if (unit.IsNull() || unit.UniqueId != this.unit)
                {
                    return false;
                }
                return cover == this.cover;
            }
            #endregion
        }
        #endregion

        //_properties
        #region Properties
        private SCache Cache { get; set; }
        private WaitForRentetorCoroutine Routine { get; set; }
        #endregion

        //_methods
        #region Methods
        ////_interface
        protected override void SetUp(CharacterInstance instance)
        {
            // The cover is computed before the null checks below. The TryGet result is ignored and
            // only the out value is used.
            _coverComputer.TryGetCoverDamageReduction(_flow.TacticMap, instance, out int cover);
            // Same unit and same value: any running animation and the current display are left
            // untouched.
            if (Cache.IsMatch(instance, cover))
            {
                return;
            }

            // Stopping here keeps a gain or hide routine started for an earlier value from
            // overwriting the display chosen below.
            CoroutineHelper.SafeStopIfRunning(Routine);
            Routine = null;

            if (instance == null
                || _flow.TacticMap == null)
            {
                _isCover.SafeSetValue(false);
                _text.SafeSetLink(0.ToCulture(), _characteristic);
                // Clearing the cache makes the next non-null unit take the direct Set path.
                Cache = new SCache();
                return;
            }

            // A different unit, or an empty cache, shows its value at once without animation.
            if (!Cache.Match(instance, cover, out bool gain))
            {
                Cache = new SCache(instance, cover);
                Set(cover);
                return;
            }

            if (gain)
            {
                Routine = CoroutineHelper.StartCoroutine(PlayGain(cover));
            }
            else if (cover <= 0)
            {
                // A drop to zero or below plays the hide animation. That animation clears the text
                // first and turns the flag off last.
                Routine = CoroutineHelper.StartCoroutine(Hide());
            }
            else
            {
                // A decrease that still leaves cover is shown without animation.
                Set(cover);
            }
            Cache = new SCache(instance, cover);
        }

        ////_hebavior
        private void Set(int cover)
        {
            _isCover.SafeSetValue(cover > 0);
            _text.SafeSetLink(cover.ToCulture(), _characteristic);
        }

        private IEnumerator PlayGain(int cover)
        {
            // Sequence: wait the global delay in frames, turn the flag on, start the
            // gain-then-idle shield animation, wait the text delay, write the number, then wait
            // for the shield routine.
            yield return Tick.WaitForFrames(_delayGlobal);
            _isCover.SafeSetValueIfChange(true);

            WaitForRentetorCoroutine shield = default;
            if (_shieldIcon.IsNotNull())
            {
                shield = CoroutineHelper.StartCoroutine(_shieldIcon.PlayThenLoop(_gain.SafeGetValue(), _idle.SafeGetValue()));
            }
            yield return Tick.WaitForFrames(_delayBeforeSetText);
            _text.SafeSetLink(cover.ToCulture(), _characteristic);
            yield return shield;
        }

        private IEnumerator Hide()
        {
            // The number is cleared at once, while the cover flag is turned off only after the
            // hide animation has played.
            _text.SafeSetLink(string.Empty, _characteristic);
            if (_shieldIcon.IsNotNull())
            {
                yield return _shieldIcon.PlayThenLoop(_hide.SafeGetValue());
            }
            _isCover.SafeSetValue(false);
        }
        #endregion
    }
    // ************************************
}
