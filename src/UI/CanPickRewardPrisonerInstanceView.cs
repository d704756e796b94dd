/*
 * Prisoner UI element type, usable wherever a PrisonerInstanceUiElement is expected.
 */
namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class CanPickRewardPrisonerInstanceView : PrisonerInstanceUiElement
    {
        protected override void SetUp(PrisonerInstance instance)
        {
        }
    }
}
