using System.Linq;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.TacticMap.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// The panels' own controls: the squad bar's items, clicked by their place in the bar.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>
        /// Clicks the n-th item (from 1) of the squad bar, as the pointer would: it selects that unit when it can be
        /// selected.
        /// </summary>
        public void Squad(int number)
        {
            var bar = _mission.Ui == null ? null : _mission.Ui.GetComponentsInChildren<CharacterInstanceSelector>().FirstOrDefault();
            var items = bar == null
                ? new LButton[0]
                : bar.GetComponentsInChildren<CharacterInstanceSelectorItem>().Select(i => i.GetComponent<LButton>()).ToArray();
            if (number < 1 || number > items.Length)
            {
                _output.WriteLine($"The squad bar shows {items.Length} units: squad 1 to {items.Length}.");
                return;
            }

            var button = items[number - 1];
            if (!button.Interactable)
            {
                _output.WriteLine($"(squad item {number} cannot be selected now)");
                return;
            }

            button.Click();
            RunFrames(InputFrames);
        }
    }
}
