/*
 * Asset that maps each weapon mod to its own dictionary of prices per weapon system. TryGetPrice
 * looks up both levels and returns false with a price of 0 when the mod or the system is missing.
 */
using System;
using Rentetor.Tools.Attributes;
using Rentetor.Tools.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Rentetor.ValleLia.Weapons;
using Sirenix.Utilities;

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "ArmoryWeaponModPricesTable", menuName = "ValleLia/WeaponMods/ArmoryWeaponModPricesTable")]
    public class ArmoryWeaponModPricesTable : RentetorScriptableObject
    {
        [Serializable]
        public class Prices
        {
            [DictionaryValueDropList(typeof(WeaponModsValueDropListGenerator))]
            [SerializeField]
            public SerializedDictionary<WeaponSystem, int> prices = new ();
        }

        /// <summary>
        /// A mod can have an entry here and still lack a price for a given system, which
        /// TryGetPrice also reports as not found.
        /// </summary>
        [SerializeField] private SerializedDictionary<WeaponModSheet, Prices> _prices;

        public bool TryGetPrice(WeaponModSheet mod, WeaponSystem system, out int price)
        {
            if (_prices.TryGetValue(mod, out Prices prices))
            {
                if(prices.prices.TryGetValue(system, out price))
                {
                    return true;
                }
            }

            price = 0;
            return false;
        }
    }
}
