/*
 * Starts narration coroutines for characters through their feedback objects. One cached context is
 * reset and handed out by GetContext, so every request reuses the same object and a caller must
 * not keep it across requests. TriggerText resolves a speaker, gets its feedback and a text from a
 * table, and returns the feedback's coroutine. The Morden and Margaret methods fill the context
 * for their voice mode, play the matching sound and wait on the feedback. The Margaret path can
 * first focus the flow on the unit and lets an input action skip. Two helpers choose the unit from
 * the player party.
 */
namespace Rentetor.ValleLia.TacticMap.Narration
{
    using System.Collections;
    using Rentetor.Helpers.Coroutines;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.Tools;
    using Rentetor.Tools.Audio;
    using Rentetor.Tools.Inputs;
    using Rentetor.Tools.Localization;
    using UnityEngine;
    using UnityEngine.InputSystem;

    [CreateAssetMenu(fileName = "CharacterNarrationFactory", menuName = "ValleLia/TacticMap/Narration/CharacterNarrationFactory")]
    public class CharacterNarrationFactory : RentetorScriptableObject
    {
        #region Editor

        [SerializeField] private CharacterNarrationFeedbackTable _feedbackTable;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private ValleLia.TacticMap.Flow.TacticMapFlowManager _flow;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _margaretSfx;
        [SerializeField] private AudioEvent _mordenSfx;
        [SerializeField] private InputActionValueRef _skipAction;
        #endregion

        #region Properties

        private CharacterNarrationContext _context;
        /// <summary>
        /// Created lazily once and then reused by every call to GetContext.
        /// </summary>
        private CharacterNarrationContext Context => this._context ??= new CharacterNarrationContext();
        #endregion

        #region Methods

        /// <summary>
        /// Returns the same instance on every call, so earlier holders see their values wiped.
        /// </summary>
        public CharacterNarrationContext GetContext()
        {
            CharacterNarrationContext context = this.Context;
            context.ResetContext();
            return context;
        }

        /// <summary>
        /// This method has no yield, so its checks and text selection run as soon as it is called,
        /// not when the coroutine starts. CoroutineHelper.Null is returned when there is nothing to
        /// play.
        /// </summary>
        public IEnumerator TriggerText(CharacterNarrationContext context, CharacterInstanceTextTable texts)
        {
            CharacterInstance speaker = context.speaker;
            if (speaker.IsNull())
            {
                if (context.Candidates.IsNullOrEmpty()) { return CoroutineHelper.Null; }
                // The random pick is written back into the context so that the text table sees
                // this speaker when it selects a line.
                speaker = context.speaker = context.GetRandom(context.Candidates);
            }

            Debug.Log($"{this.name} trigger {texts} for {speaker}");

            // The speaker can still be null here if the candidate list held a null entry.
            if (speaker.IsNull() || !this._feedbackTable.TryGetValue(speaker, out CharacterNarrationFeedback feedback))
            {
                return CoroutineHelper.Null;
            }

            context.text = texts.GetText(context);
            return feedback.TriggerNarration(context);
        }

        /// <summary>
        /// Unlike TriggerText this is an iterator, so the lookup and context setup happen only when
        /// the coroutine is first advanced.
        /// </summary>
        public IEnumerator PlayMordenText(CharacterInstance unit, LocalizedStringHandler text, float duration, bool sfx)
        {
            if (!this._feedbackTable.TryGetValue(unit, out CharacterNarrationFeedback feedback))
            {
                yield break;
            }

            CharacterNarrationContext context = this.GetContext();
            context.speaker = unit;
            context.blockFlow = true;
            context.isMargaret = false;
            context.isMorden = true;
            context.text = text;
            context.duration = duration;

            // Stopping first keeps a previous Morden sound from overlapping; it is stopped again
            // once the narration ends.
            this._audioPlayer.SafeStop(this._mordenSfx);
            if (sfx) { this._audioPlayer.SafePlay(this._mordenSfx, unit); }
            yield return feedback.TriggerNarration(context);
            this._audioPlayer.SafeStop(this._mordenSfx);
        }

        public IEnumerator PlayMargaretText(CharacterInstance unit, LocalizedStringHandler text, bool blockFlow = false)
        {
            if (!this._feedbackTable.TryGetValue(unit, out CharacterNarrationFeedback feedback))
            {
                yield break;
            }

            CharacterNarrationContext context = this.GetContext();
            context.speaker = unit;
            context.isMargaret = true;
            context.blockFlow = blockFlow;

            context.text = text;

            // With blockFlow the flow focuses the unit before the sound and text start.
            if (blockFlow) { yield return this._flow.FocusUnit(unit); }

            this._audioPlayer.SafePlay(this._margaretSfx, unit);
            // StartAndWait launches the narration at once; the using block disposes the wrapper
            // when the wait ends or is cut short.
            using (WaitForRentetorCoroutine routine = (feedback.TriggerNarration(context)).StartAndWait())
            {
                // The skip handler is registered only while this routine is awaited and is removed
                // right after.
                this._skipAction.SafeRegisterPerform(OnSkip, true);
                yield return routine;
                this._skipAction.SafeRegisterPerform(OnSkip, false);


                // Skips the feedback, stops the waited routine and unregisters itself, so a second
                // press during the same narration does nothing.
                void OnSkip(InputAction input)
                {
                    feedback.Skip();
                    routine.SafeStopIfRunning(false);
                    this._skipAction.SafeRegisterPerform(OnSkip, false);
                }
            }
        }

        public IEnumerator PlayMargaretFirstUnit(LocalizedStringHandler text, bool blockFlow)
        {
            // Takes the party instance at index 0.
            CharacterInstance unit = this._playerParty.Instances.SafeGet(0);
            return this.PlayMargaretText(unit, text, blockFlow);
        }

        public IEnumerator PlayMargaretClosestUnit(Node target, LocalizedStringHandler text, bool blockFlow)
        {
            // Speaks from the party unit that the party reports as closest to the target node.
            CharacterInstance unit = this._playerParty.Closest(target);
            return this.PlayMargaretText(unit, text, blockFlow);
        }
        #endregion
    }
}
