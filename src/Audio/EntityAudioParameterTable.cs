/*
 * Routes an attack target to the one parameter table that matches its kind, and lets that table
 * fill the dictionary.
 */
namespace Rentetor.ValleLia.TacticMap.Audio {
    using Rentetor.Tools.Audio;
    using Sirenix.OdinInspector;
    using System.Collections.Generic;
    using TacticMap.Attack;
    using Rentetor.ValleLia.Characters;
    using UnityEngine;

    public class EntityAudioParameterTable : RentetorScriptableObject {
        [SerializeField] private AudioParameter _parameter;
        [SerializeField] private VehicleAudioParameterTable _vehicleAudioParameter;
        [SerializeField] private CharacterAudioParameterTable _unitAudioParameter;
        [SerializeField] private BossAudioParameterTable _bossAudioParameter;


        /// <summary>
        /// The checks run in order, so a target that yields a vehicle target is never treated as a
        /// character or a boss. A target matching none of the three leaves the dictionary
        /// untouched.
        /// </summary>
        public void Fill(Target target, Dictionary<string, float> parameters) {
            if (target.TryGetVehicleTarget(out var vehicleTarget)) {
                _vehicleAudioParameter.Fill(vehicleTarget, parameters);
            } else if (target.TryGetCharacterTarget(out var characterTarget)) {
                _unitAudioParameter.Fill(characterTarget, parameters);
            } else if (target.IsBoss()) {
                var boss = target.BossModule.Owner;
                _bossAudioParameter.Fill(boss, parameters);
            }
        }
    }
}
