/*
 * Tutorial condition that holds when the tactic map's boss is desynchronized or when any instance
 * of the enemy party is. The boss is checked first, and it may be absent.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "DesynchronizationTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/AnyCharacterCoverTutorialCondition")]
    internal class DesynchronizationTutorialCondition : TutorialCondition
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _enemyParty;

        protected override bool Compute()
        {
            // A null map gives a null boss, which the following check handles before IsDesync is
            // called.
            BossInstance boss = _flow.TacticMap?.Boss;
            if (boss.IsNotNull() && boss.IsDesync())
                return true;

            foreach (CharacterInstance instance in _enemyParty.Instances)
                if (instance.IsDesynchronized())
                    return true;

            return false;
        }
    }
}
