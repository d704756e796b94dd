/*
 * Scriptable asset that shares one EnemyReinforcementsContext, creating it on demand when none
 * exists yet.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.EnemyReinforcements
{
    [CreateAssetMenu(fileName = "EnemyReinforcementsContextReference", menuName = "ValleLia/TacticMap/Flow/EnemyReinforcementsContextReference")]
    public class EnemyReinforcementsContextReference : Reference<EnemyReinforcementsContext>
    {
        protected override void CheckObjectValidity()
        {
            _object ??= new EnemyReinforcementsContext();
        }
    }
}
