/*
 * Spawns the current mission's skybox prefab through Addressables and swaps it whenever the
 * mission reference signals a change. On enable it builds the skybox and starts listening; on
 * disable it stops listening; on destroy it also releases the spawned instance. Each change reruns
 * SetSkybox, which releases the previous instance before instantiating the next one. The prefab is
 * chosen in this order: a per-mission entry, which can also give a parent transform, then a biome
 * entry matched by enum, then one matched by biome sheet, then the default.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class TacticMapSkybox : MonoBehaviour
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private MissionSheetReference _mission  = null;
        /// <summary>
        /// Biome entries, checked only when no per-mission entry matches the mission sheet.
        /// </summary>
        [SerializeField] private List<BiomeSkybox>     _skyboxes = null;

        [SerializeField] private List<MissionSkybox>      _missionSkyboxes = null;
        [SerializeField] private BiomeSkybox              _defaultSkybox   = null;

        #endregion

        [System.Serializable]
        private class BiomeSkybox
        {
            public BiomeSheet biome;
            public EBiome ebiome;
            public AssetReferenceGameObject skyboxRef;
        }
        
        [System.Serializable]
        private class MissionSkybox
        {
            public MissionSheet mission;
            public AssetReferenceGameObject skyboxRef;
            /// <summary>
            /// Parent for the spawned skybox. When this is null, the skybox is parented under this
            /// object.
            /// </summary>
            public Transform root;
        }

        // ==============================================================================================================
        #region Register

        private System.Action SetSkyboxAction => _setSkyboxAction ?? (_setSkyboxAction = SetSkybox);
        /// <summary>
        /// Cached so that every Listen call, both registering and unregistering, receives this same
        /// delegate instance instead of a newly created one.
        /// </summary>
        private System.Action _setSkyboxAction = null;

        private void OnEnable()
        {
            SetSkybox();
            Register(true);
        }

        private void OnDisable() => Register(false);

        private void OnDestroy()
        {
            // Stops listening before releasing, so a late mission change cannot respawn a skybox
            // during teardown.
            Register(false);
            ReleaseCurrentSkybox();
        }

        private void Register(bool toggle)
        {
            _mission.Listen(this, SetSkyboxAction, toggle);
        }
        #endregion

        // ==============================================================================================================
        private GameObject _currentSkybox = null;
        private AsyncOperationHandle<GameObject> _currentSkyboxInstantiateOperation;
        
        private void SetSkybox()
        {
            EBiome biomeType = _mission.Biome;
            BiomeSheet biome = _mission?.Object?.Biome;
            
            // Releasing first keeps at most one spawned skybox alive. A repeated call for the same
            // mission still destroys the skybox and spawns it again.
            ReleaseCurrentSkybox();

            AssetReferenceGameObject gameRef = GetSkybox(biomeType, biome, _mission.Object, out Transform root);
            root = root ?? transform;
            
            _currentSkyboxInstantiateOperation = gameRef.InstantiateAsync(root);

            // WaitForCompletion blocks until the instance exists, so the skybox is in place and
            // active before SetSkybox returns rather than on a later frame.
            _currentSkybox = _currentSkyboxInstantiateOperation.WaitForCompletion();
            _currentSkybox.SetActive(true);
        }

        private void ReleaseCurrentSkybox()
        {
            // Clearing the reference after release turns a second call into a no-op, so OnDestroy
            // following an earlier release does not release the same handle twice.
            if (_currentSkybox != null)
            {
                Addressables.ReleaseInstance(_currentSkyboxInstantiateOperation);
                _currentSkybox = null;
            }
        }

        private AssetReferenceGameObject GetSkybox(EBiome eBiome, BiomeSheet biome, MissionSheet sheet, out Transform root)
        {
            var defaultSkybox = _defaultSkybox.skyboxRef;
            root = null;
            // With no mission sheet, both the per-mission and the biome lookups are skipped. Root
            // stays null, so the default skybox goes under this object.
            if (sheet.IsNull())
                return defaultSkybox;
            
            foreach (var entry in _missionSkyboxes)
            {
                if (entry.mission == sheet)
                {
                    root = entry.root;
                    return entry.skyboxRef;
                }
            }
            
            if (TryGetEntry(eBiome, biome, out var skybox))
                return skybox.skyboxRef;
            return defaultSkybox;
        }

        /// <summary>
        /// The enum is tried against every entry before any sheet comparison, so an enum match late
        /// in the list wins over a sheet match earlier in it.
        /// </summary>
        private bool TryGetEntry(EBiome eBiome, BiomeSheet biome, out BiomeSkybox skybox)
        {
            foreach (var entry in _skyboxes)
            {
                if (entry.ebiome == eBiome)
                {
                    skybox = entry;
                    return true;
                }
            }
            
            foreach (var entry in _skyboxes)
            {
                if (entry.biome == biome)
                {
                    skybox = entry;
                    return true;
                }
            }

            skybox = null;
            return false;
        }
    }
}
