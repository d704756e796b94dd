/*
 * Maps vehicle sheets to addressable prefab references and also holds the reference for the
 * delayed vehicle invocation prefab. Lookup by sheet is a dictionary read, while lookup by id
 * scans the entries.
 */
using System;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "VehicleInstanceFactory", menuName = "ValleLia/TacticMap/VehicleInstanceFactory")]
    internal class VehicleInstanceFactory : RentetorScriptableObject
    {
        [Serializable] private class VehiclePrefabAddressableConfig : Pair<VehicleSheet, AssetReferenceGameObject> {}
        [Serializable] private class SerializedVehiclePrefabAddressableDictionary : SerializedDictionary<VehicleSheet, AssetReferenceGameObject, VehiclePrefabAddressableConfig> {}

        [SerializeField] private AssetReferenceGameObject _delayedVehicleInvocationPrefabRef;
        [SerializeField] private SerializedVehiclePrefabAddressableDictionary _entriesRef;
        public AssetReferenceGameObject DelayedVehicleInvocationPrefabRef => _delayedVehicleInvocationPrefabRef;

        internal AssetReferenceGameObject GetPrefabRef(VehicleSheet sheet)
        {
            // Returns null when the sheet has no entry.
            return _entriesRef.TryGetValue(sheet, out AssetReferenceGameObject prefabRef) ? prefabRef : null;
        }

        internal AssetReferenceGameObject GetPrefabRef(string sheetId, out VehicleSheet sheet)
        {
            // Linear scan that returns the first entry whose sheet UniqueId matches. With no
            // match, both the reference and the out sheet are null.
            foreach (KeyValuePair<VehicleSheet, AssetReferenceGameObject> entry in _entriesRef)
            {
                if (entry.Key.UniqueId == sheetId)
                {
                    sheet = entry.Key;
                    return entry.Value;
                }
            }

            sheet = null;
            return null;
        }
    }
}
