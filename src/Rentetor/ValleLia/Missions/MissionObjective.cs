using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// An objective of a mission: its type and its numbers (turns count, enemies to kill...), each
    /// keyed by a characteristic.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionObjective", menuName = "ValleLia/Missions/MissionObjective")]
    public class MissionObjective : RentetorScriptableObject
    {
        [SerializeField] private MissionObjectiveType _objectiveType;
        [SerializeField] private List<Value> _values = new List<Value>();

        public MissionObjectiveType ObjectiveType => _objectiveType;

        /// <summary>
        /// The objective's number for the characteristic, 0 when it has none.
        /// </summary>
        public int GetValue(Characteristic characteristic)
        {
            foreach (var value in _values)
            {
                if (value.characteristic == characteristic)
                {
                    return value.value;
                }
            }

            return 0;
        }

        [Serializable]
        private class Value
        {
            public Characteristic characteristic;
            public int value;
        }
    }
}
