/*
 * Contract for groups that add their entities to a list supplied by the caller.
 */
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap
{
    public interface IEntityGroup
    {
        void FillEntities(List<SEntity> entities);
    }
}
