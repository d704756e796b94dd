/*
 * Looks up, per WeaponSheet, the material and AreaShaderAnimation used to show that weapon's
 * delayed hits. TryGet returns false when the weapon has no entry.
 */
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using System;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class WeaponDelayedHitShaderTable : RentetorScriptableObject
    {
        [SerializeField] private WeaponShaderConfigDictionary _collection;

        internal bool TryGet(WeaponSheet weapon, out ShaderConfig config)
        {
            return _collection.TryGetValue(weapon, out config);
        }

        /// <summary>
        /// Read-only pairing of a material with the animation that drives its shader properties;
        /// both values are set only in the serialized asset.
        /// </summary>
        [Serializable] public class ShaderConfig
        {
            [SerializeField] private Material _material;
            [SerializeField] private AreaShaderAnimation _animation;

            public Material Material => _material;
            public AreaShaderAnimation Animation => _animation;
        }

        /// <summary>
        /// Concrete serializable pair and dictionary types that back _collection.
        /// </summary>
        [Serializable,] public class WeaponShaderConfigPair : Pair<WeaponSheet, ShaderConfig> { }       
        [Serializable,] public class WeaponShaderConfigDictionary : SerializedDictionary<WeaponSheet, ShaderConfig, WeaponShaderConfigPair> { }
    }
}
