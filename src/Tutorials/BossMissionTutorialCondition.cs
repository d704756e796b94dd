/*
 * Tutorial condition for boss missions. It is false unless the referenced mission sheet exists and
 * is flagged as a boss mission. When a specific boss sheet is also set, the tactic map's current
 * boss must use that sheet.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "BossMissionTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/BossMissionTutorialCondition")]
    internal class BossMissionTutorialCondition : TutorialCondition
    {
        [SerializeField] private MissionSheetReference _mission;
        [SerializeField] private BossSheet _specificBoss;
        [SerializeField] private Flow.TacticMapFlowManager _flow;

        protected override bool Compute()
        {
            MissionSheet mission = _mission.SafeGetObject();
            if (mission.IsNull() || !mission.IsBossMission)
                return false;

            // With no specific boss set, any boss mission qualifies. A missing flow, map or boss
            // later gives a null sheet, which never equals the set boss.
            if (_specificBoss.IsNull())
                return true;

            BossInstance boss = _flow.Safe()?.TacticMap?.Boss.Safe();

            return _specificBoss == boss?.Sheet;
        }
    }
}
