/*
 * Abstract asset; subclasses supply, per map graph, a POW count, a spawn check and a no-spawn
 * handler.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public abstract class PrisonerSpawnComputer : RentetorScriptableObject
    {
        public abstract int MaxRemainingPOWs(TacticMapGraph graph);
        public abstract bool CanSpawnPOW(TacticMapGraph graph);
        public abstract void NoSpawns(TacticMapGraph graph);
    }
}
