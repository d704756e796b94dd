/*
 * Asset reference that owns the shared ObjectivesContext. It creates the context on first reset
 * and reuses it afterwards, so callbacks registered on it stay attached. Reference listeners are
 * notified after each reset. The admin reset reruns Reset with the current rewards and secondary
 * objective, then forces the given statuses.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    [CreateAssetMenu(fileName = "ObjectivesContextReference", menuName = "ValleLia/TacticMap/Flow/ObjectivesContextReference")]
    public class ObjectivesContextReference : Reference<ObjectivesContext>
    {
        internal void Reset(MissionSheet? mission, MissionReward? mainReward, MissionObjective? secondaryObjective, MissionReward? secondaryReward)
        {
            _object ??= new ObjectivesContext();
            _object.Reset(mission, mainReward, secondaryObjective, secondaryReward);

            InvokeOnChanged();
        }

        public void AdminResetObjectiveContext(MissionSheet? mission, EObjectiveStatus main, EObjectiveStatus secondary)
        {
            Reset(mission, _object?.MainReward, _object?.SecondaryObjective, _object?.SecondaryReward);
            // Reset guarantees _object is set, hence the non-null assertion. The statuses are
            // applied afterwards because Reset puts both back to OnGoing.
            _object!.SetStatuses(main, secondary);
        }
    }
}
