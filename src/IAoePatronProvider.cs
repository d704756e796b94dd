using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap
{
    // Provides an AoEPatron for UI purposes
    public interface IAoePatronProvider
    {
        /// <summary>
        /// Builds the patron from the special-action UI context.
        /// </summary>
        AoEPatron GetAoEPatron(UI.SpecialActionUiContext context);
    }
}
