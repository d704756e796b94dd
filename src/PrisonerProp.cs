/*
 * Adds no members; all behaviour is inherited from PropModule.
 */
using Rentetor.ValleLia.TacticMap.Props;

namespace Rentetor.ValleLia.TacticMap
{
    public class PrisonerProp : PropModule {}
}
