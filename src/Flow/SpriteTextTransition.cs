/*
 * Shows the configured text with UI animations, then hides it, waiting for each step to finish.
 * Text lets other code change the string before the transition runs.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class SpriteTextTransition : TransitionView
    {
        [SerializeField] private string _text;
        [SerializeField] private SpriteText _spriteText;

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        protected override IEnumerator GetRun()
        {
            yield return _spriteText.ShowTextWithUiAnims(_text);
            yield return _spriteText.HideTextWithUiAnims();
        }
    }
}
