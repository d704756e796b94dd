/*
 * Contract for a synchronized attack group. It exposes the graph and the main attack, creates
 * extra attacks for other attackers with an optional range, and lists them either as a pooled
 * list, whose handle the caller disposes, or as an enumerable.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public interface ISynchronizationContext
    {
        TacticMapGraph Graph { get; }
        AttackContext Attack { get; }

        AttackContext CreateSynchronizedAttack(CharacterInstance attacker, Node origin, Node pivot,
            AttackRangeContext range = null);

        PoolableList<AttackContext> PoolAttacks(out List<AttackContext> attacks);
        IEnumerable<AttackContext> GetSynchronizedAttacks();
        bool AllowMiss { get; }
    }
}
