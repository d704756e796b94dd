/*
 * Awards experience to every unit in the player party's AllInstances at mission end, based on
 * objective results. The main objective grants its amount when completed. A completed secondary
 * objective adds its own amount, plus its reward amount when that reward is experience. All of
 * this happens in PostProcess(out), which returns false with no routine.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.Missions;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ExperienceMissionEndFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ExperienceMissionEndFlowPostProcessor")]
    class ExperienceMissionEndFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private ObjectivesContextReference _objectives;
        [SerializeField] private int _mainObjectiveXPAmount;
        [SerializeField] private int _secondaryObjectiveXPAmount;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private MissionRewardType _experienceReward;

        protected override bool PostProcess(out IEnumerator postProcess) {
            var context = _objectives.Object;
            
            var mainStatus = context.MainStatus;
            var secondaryStatus = context.SecondaryStatus;

            // Example: main 100 and secondary 50 both completed, with an experience-type secondary
            // reward of 25, give 175 XP. If only the secondary is completed, the total is 75.
            var gain = 0;
            if (mainStatus == EObjectiveStatus.Completed) {
                gain = _mainObjectiveXPAmount;
            }

            if (secondaryStatus == EObjectiveStatus.Completed) {
                gain += _secondaryObjectiveXPAmount;
                // The secondary reward amount counts only when its type matches the configured
                // experience reward type.
                if (context.SecondaryReward.IsNotNull() && context.SecondaryReward.RewardType == _experienceReward) {
                    gain += context.SecondaryReward.RewardAmount; 
                }
            }

            // Every unit receives the same total, even when that total is 0.
            foreach (var unit in _playerParty.AllInstances) {
                unit.AddXp(gain);
            }

            postProcess = null;
            return false;
        }
    }
}
