/*
 * Mutable state shared by one narration request: who speaks, or candidates to pick from, which
 * voice mode applies, whether flow is blocked, and the chosen text and duration. The factory
 * reuses one instance, so ResetContext must run before each new request.
 */
namespace Rentetor.ValleLia.TacticMap.Narration
{
    using System.Collections.Generic;
    using Rentetor.Tools;
    using Rentetor.Tools.Localization;

    public class CharacterNarrationContext
    {
        #region Fields

        public CharacterInstance speaker;
        public bool isMargaret;
        public bool isMorden;
        public bool blockFlow;
        #endregion

        #region Internal fields

        /// <summary>
        /// Set by the factory after the speaker is resolved; read by the feedback that plays the
        /// narration.
        /// </summary>
        internal LocalizedStringHandler text;
        internal float duration;
        #endregion

        #region Properties

        private List<CharacterInstance> _candidates;
        public List<CharacterInstance> Candidates => this._candidates ??= new List<CharacterInstance>();
        #endregion

        #region Methods

        /// <summary>
        /// Empties the candidate list but keeps its allocation for the next request.
        /// </summary>
        internal void ResetContext()
        {
            this.speaker = null;
            this.isMargaret = false;
            this.isMorden = false;
            this.duration = 0;
            this.blockFlow = false;
            this._candidates?.Clear();
        }

        /// <summary>
        /// Shared random pick used both for choosing a line and for choosing a speaker among
        /// candidates.
        /// </summary>
        internal T GetRandom<T>(List<T> list)
        {
            return list.Random();
        }
        #endregion
    }
}
