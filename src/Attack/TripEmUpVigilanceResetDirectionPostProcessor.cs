/*
 * Turns each actual target that has the vigilance status to the direction its vigilance computer
 * reports, when that differs from its current facing. The work is done at once, and false is
 * returned with no coroutine to wait on.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TripEmUpVigilanceResetDirectionPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/TripEmUpVigilanceResetDirectionPostProcessor")]
    class TripEmUpVigilanceResetDirectionPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Status _vigilance;
        [SerializeField] private TripEmUpVigilanceComputer _vigilanceComputer;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (var pool = PoolableList<CharacterInstance>.Pool())
            {
                // Only actual targets are considered; destroyed ones are not included.
                attack.FillTargets(pool.List, TargetsContext.ETargetFilter.ActualOnly);
                foreach (var character in pool.List)
                {
                    // HasVigilance is only queried for characters that hold the status, and the
                    // view is reset only on a real change of direction.
                    if (character.HasStatus(_vigilance) && _vigilanceComputer.HasVigilance(character, out EDirection direction) && direction != character.CurrentDirection)
                    {
                        character.View.ResetDirection(direction);
                    }
                }
            }

            postProcess = null;
            return false;
        }
    }
}
