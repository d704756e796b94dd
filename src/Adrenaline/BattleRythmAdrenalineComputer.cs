/*
 * Whenever an attack kills at least one unit, gives a fixed adrenaline gain to every living unit
 * on the attack's graph that has the configured ability, whether or not that unit attacked. Path
 * contexts add nothing.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "BattleRythmAdrenalineComputer",
        menuName = "ValleLia/TacticMap/Adrenaline/BattleRythmAdrenalineComputer")]
    internal class BattleRythmAdrenalineComputer : AdrenalineComputer
    {
        [SerializeField] private Ability _battleRythm;
        [SerializeField] private int _adrenalineGain = 1;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            if (attack.CountUnitsKilled() <= 0)
                return;

            // The pooled units list is released when the method ends.
            using var pool = attack.Graph.PoolUnitsAliveWithAbility(_battleRythm, out List<CharacterInstance> units);

            foreach (var unit in units)
                context.Add(unit, _adrenalineGain);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
