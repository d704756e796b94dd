/*
 * Shows a unit's surge as a shield icon and a text value, animating only changes that happen to
 * the same unit. A small cache stores the last unit id and surge. It skips redundant updates and
 * tells a gain from a drop. When a surge gain and a drop to zero happen on the same unit,
 * coroutines play the gain and hide animations with configured frame delays. A change of unit, or
 * a drop that stays positive, updates the display at once. The whole display is turned off when
 * the adrenaline configuration says surge gives no damage reduction this turn.
 */
using Values;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class SurgeView : CharacterInstanceUiElement
    {
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [Space]
        [SerializeField] private AdrenalineConfiguration _adrenalineConfiguration;
        [SerializeField] private Characteristic _characteristic;
        [Space]
        [SerializeField] private RentetorText _text;
        [Space, Header("State")]
        [SerializeField] private BoolTarget _hasSurge;
        [SerializeField] private SpriteListValue _idle;
        [SerializeField] private SpriteListValue _gain;
        [SerializeField] private SpriteListValue _hide;
        [SerializeField, Space] private AnimSprite _shieldIcon;
        [Space, Header("Time")]
        [SerializeField] private IntValueRef _delayGlobal;
        [SerializeField] private IntValueRef _delayBeforeSetText;

        /// <summary>
        /// Starts as default, with a null id and a surge of 0, and is rewritten after each handled
        /// update.
        /// </summary>
        private SCache Cache { get; set; }
        private WaitForRentetorCoroutine Routine { get; set; }

        protected override void SetUp(CharacterInstance instance)
        {
            int surge = _applyAdrenaline.GetSurge(instance);
            // The same unit with the same surge needs no update and no animation.
            if (Cache.IsMatch(instance, surge)) return;
            // Resets the cache to (null, 0), so the next valid unit counts as a change of unit and
            // is shown without animation.
            if (instance is null || !_adrenalineConfiguration.SurgeGivesDamageReductionForCurrentTurn)
            {
                _hasSurge.SafeSetValue(false);
                _text.SafeSetLink(string.Empty, _characteristic);
                Cache = new(null, 0);
                return;
            }

            bool isGain;
            // A different unit means there is nothing to compare with, so the new value is shown
            // at once.
            if (!Cache.Match(instance, surge, out isGain))
            {
                Cache = new(instance, surge);
                Set(surge);
                return;
            }

            // Example with a cached surge of 2 on the same unit: a new value of 3 plays the gain
            // animation, 0 plays the hide animation, and 1 is shown at once.
            if (isGain)
            {
                Routine = CoroutineHelper.StartCoroutine(PlayGain(surge));
            }
            else if (surge <= 0)
            {
                Routine = CoroutineHelper.StartCoroutine(Hide());
            }
            else
            {
                Set(surge);
            }

            // Stores the new value even though the coroutine may still be running, so a repeated
            // call with the same surge returns early.
            Cache = new(instance, surge);
        }

        private void Set(int surge)
        {
            _hasSurge.SafeSetValue(surge > 0);
            _text.SafeSetLink(surge.ToCulture(), _characteristic);
        }
        
        private System.Collections.IEnumerator PlayGain(int surge)
        {
            // Waits _delayGlobal frames before showing the shield, then waits _delayBeforeSetText
            // more frames before updating the number.
            yield return Tick.WaitForFrames(_delayGlobal);
            _hasSurge.SafeSetValueIfChange(true);

            WaitForRentetorCoroutine shield = null;
            if (_shieldIcon.IsNotNull())
            {
                // Plays the gain sprites and then loops the idle sprites.
                shield = CoroutineHelper.StartCoroutine(_shieldIcon.PlayThenLoop(_gain.SafeGetValue(), _idle.SafeGetValue()));
            }
            
            yield return Tick.WaitForFrames(_delayBeforeSetText);
            _text.SafeSetLink(surge.ToCulture(), _characteristic);
            // Finishes after the shield coroutine. When there is no icon, shield stays null.
            yield return shield;
        }
        
        private System.Collections.IEnumerator Hide()
        {
            _text.SafeSetLink(string.Empty, _characteristic);
            if (_shieldIcon.IsNotNull())
            {
                // The flag is turned off only after the hide animation has played, so the icon
                // stays visible while it plays.
                yield return _shieldIcon.PlayThenLoop(_hide.SafeGetValue());
            }
            _hasSurge.SafeSetValue(false);
        }

        /// <summary>
        /// Stores the unit's UniqueId instead of the instance, so matching is by id.
        /// </summary>
        private struct SCache
        {
            public string unit;
            public int surge;
            public SCache(CharacterInstance unit, int surge)
            {
                this.unit = unit?.UniqueId;
                this.surge = surge;
            }

            public bool Match(CharacterInstance unit, int surge, out bool isGain)
            {
                isGain = false;
                if (unit.IsNull() || unit.UniqueId != this.unit) return false;
                // isGain is true only for a strict increase.
                isGain = surge > this.surge;
                return true;
            }
            
            public bool IsMatch(CharacterInstance unit, int surge)
            {
                if (unit.IsNull() || unit.UniqueId != this.unit) return false;
                return surge == this.surge;
            }
        }
    }
}
