/*
 * UI element for upcoming enemy reinforcements. It writes the next-turn spawn count, and whether
 * that count is above zero, into its value targets. When no context is set, it resets them to
 * false and 0.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.EnemyReinforcements
{
    internal class EnemyReinforcementsContextSpawnsNextTurnView : EnemyReinforcementsContextUiElement
    {
        [SerializeField] private BoolTarget _hasSpawnsNextTurn;
        [SerializeField] private IntTarget _spawnsNextTurn;
        protected override void SetUp(EnemyReinforcementsContext instance)
        {
            if (instance == null)
            {
                _hasSpawnsNextTurn.SafeSetValue(false);
                _spawnsNextTurn.SafeSetValue(0);
                return;
            }

            _hasSpawnsNextTurn.SafeSetValue(instance.SpawnsNextTurn > 0);
            _spawnsNextTurn.SafeSetValue(instance.SpawnsNextTurn);
        }
    }
}
