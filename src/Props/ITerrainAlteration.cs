/*
 * Contract for terrain alterations whose turn count can be reset.
 */
namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface ITerrainAlteration
    {
        void ResetTurns();
    }
}
