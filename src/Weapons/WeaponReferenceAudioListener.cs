/*
 * Adds weapon audio parameters for the listener's reference: a WeaponInstanceReference has its
 * weapon's values filled from the system audio table.
 */
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Audio;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    public class WeaponReferenceAudioListener : Rentetor.Tools.Audio.ReferenceAudioListener
    {
        [SerializeField] private WeaponSystemAudioParameterTable _audioTable;

        protected override void SetupParameters(Dictionary<string, float> sfxParams)
        {
            // Casting to object makes this a plain reference null check that bypasses any
            // overloaded ==.
            if ((object)_reference != null)
            {
                if(_reference is WeaponInstanceReference)
                {
                    _audioTable.Fill((_reference as WeaponInstanceReference).Object, sfxParams);
                }
            }
        }
    }
}
