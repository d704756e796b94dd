/*
 * Shows a timed narration line for one character. Each feedback registers itself in a shared table
 * under the character it currently displays, so narration code can find it by character.
 * TriggerNarration restarts the display routine and returns what the caller should wait on. The
 * routine sets the text, shows the bubble with the speaker flags and hides it after a duration.
 * Skip stops the routine and hides the bubble at once.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools.ValueTarget;
using Values;
using UnityEngine;
using Rentetor.Tools.Localization;

namespace Rentetor.ValleLia.TacticMap.Narration
{
    [CreateAssetMenu(fileName = "CharacterNarrationFeedbackTable", menuName = "ValleLia/TacticMap/Narration/CharacterNarrationFeedbackTable")]
    class CharacterNarrationFeedbackTable : RuntimeTable<CharacterInstance, CharacterNarrationFeedback>
    {
    }

    class CharacterNarrationFeedback : CharacterInstanceUiElement
    {
        [SerializeField] private CharacterNarrationFeedbackTable _table;
        [SerializeField] private FloatValueRef _synchroneDuration;
        [SerializeField] private FloatValueRef _visibleDuration;
        [SerializeField] private BoolTarget _isVisible;
        [SerializeField] private BoolTarget _isMargaret;
        [SerializeField] private BoolTarget _isMorden;
        [SerializeField] private LocalizeStringValueTarget _text;

        private CharacterInstance _registered;
        /// <summary>
        /// Handle of the running display routine. It is stopped before each new narration and by
        /// Skip.
        /// </summary>
        private WaitForRentetorCoroutine _routine;

        internal IEnumerator TriggerNarration(CharacterNarrationContext context)
        {
            _routine.SafeStopIfRunning();
            _routine = CoroutineHelper.StartCoroutine(ShowRoutine(context));
            // With blockFlow the caller waits for the whole display; otherwise it waits only
            // _synchroneDuration while the bubble stays up in the background.
            if (context.blockFlow)
            {
                return _routine;
            }
            else
            {
                return new RentetorWaitForSeconds(_synchroneDuration);
            }
        }

        internal void Skip()
        {
            _routine.SafeStopIfRunning();
            _isVisible.SafeSetValue(false);
        }

        protected override void AdditionnalRegister(bool register)
        {
            base.AdditionnalRegister ( register );
            Register(register);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            Register(true);
        }

        /// <summary>
        /// On unregister, the table entry for _registered is removed. On register, the entry for
        /// the previously registered character is removed only if it still points to this feedback,
        /// so another feedback that has taken over that character keeps its slot.
        /// </summary>
        private void Register(bool toggle)
        {
            if(!toggle)
            {
                if(_registered == null) return;
                _table.Remove(_registered);
                _registered = null;
                return;
            }

            var instance = Current;
            if(_registered == instance) return;
            if(_registered != null && _table.TryGetValue(_registered, out var other) && other == this)  _table.Remove(_registered);
            _registered = instance;
            // A null current character leaves nothing registered in the table.
            if(instance == null) return;
            _table[instance] = this;
        }

        private IEnumerator ShowRoutine(CharacterNarrationContext context)
        {
            _text.SafeSetValue(context.text);
            // Waits one frame after setting the text before turning visibility on.
            yield return null;
            _isVisible.SafeSetValue(true);
            _isMargaret.SafeSetValueIfChange(context.isMargaret);
            _isMorden.SafeSetValueIfChange(context.isMorden);
            // A non-positive context duration falls back to the configured visible duration. For
            // example, 0 uses _visibleDuration, while 2.5 waits 2.5 seconds.
            float duration = context.duration > 0 ? context.duration : _visibleDuration;
            yield return new RentetorWaitForSeconds(duration);
            _isVisible.SafeSetValue(false);
        }
    }
}
