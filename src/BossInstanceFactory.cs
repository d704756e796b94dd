/*
 * Spawns bosses from addressable prefabs keyed by boss sheet. Spawn instantiates the prefab
 * asynchronously and applies difficulty modifiers based on how many regions have been won this
 * run. It then initializes and names the boss, sets it up through the boss controller table with
 * the scene's AiController, and registers it with the graph, the room and the shared boss
 * reference. An optional wrapper receives the instance, since a coroutine cannot return it.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using System.Collections;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "BossInstanceFactory", menuName = "ValleLia/TacticMap/BossInstanceFactory")]
    public class BossInstanceFactory : RentetorScriptableObject
    {
        [SerializeField]
        private BossInstanceReference _bossReference = null;
        [SerializeField]
        private AbstractBossTable _bossControllerTable = null;
        [SerializeField]
        private SerializedBossPrefabDictionary _entries = null;
        [SerializeField, Header("Difficulty")]
        private BossDifficultyTable _difficultyTable = null;

        #region API
        /// <summary>
        /// Returns null for a sheet that has no entry.
        /// </summary>
        public AssetReference GetAssetReference(BossSheet sheet)
        {
            if (_entries.TryGetValue(sheet, out var data) == false)
            {
                return null;
            }
            return data;
        }

        #endregion

        #region External API
        /// <summary>
        /// Linear search over the sheet keys by UniqueId; null when nothing matches.
        /// </summary>
        internal BossSheet GetSheet(string sheetId)
        {
            foreach (var sheet in _entries.Keys)
            {
                if (sheet.UniqueId == sheetId) { return sheet; }
            }
            return null;
        }

        internal IEnumerator Spawn(BossSheet sheet, TacticMapGraph graph, Node node, TacticMapRoom room)
        {
            return Spawn(null, sheet, graph, node, room);
        }

        /// <summary>
        /// Modifiers are added before Init, so the health computed in Init already includes the
        /// difficulty scaling.
        /// </summary>
        internal IEnumerator Spawn(PoolableWrapper<BossInstance> wrapper, BossSheet sheet, TacticMapGraph graph, Node node, TacticMapRoom room)
        {
            var reference = GetAssetReference(sheet);
            var async = reference.InstantiateAsync();
            yield return async;
            BossInstance boss = async.Result.GetComponent<BossInstance>();

            int victoriesCount = graph.RegionsWonInRunCount;
            using (Modifiers newModifiers = _difficultyTable.PoolModifiers(sheet, victoriesCount))
            {
                boss.AddModifiers(newModifiers, true);
            }
            yield return boss.Init(sheet, graph, node);
            // The name comes from the sheet id, so two bosses from the same sheet share one id.
            boss.SetUniqueId("Boss " + sheet.UniqueId);
            AiController controller = FindObjectOfType<AiController>();
            yield return _bossControllerTable.Init(controller, graph, room, boss);
            graph.SetBoss(boss);
            room.SetBoss(boss);
            _bossReference.SafeSetObject(boss);

            // Set last, so the wrapper holds a value only once the boss is fully registered.
            if (wrapper != null) { wrapper.value = boss; }
        }
        #endregion
        #region Nested Classes
        [System.Serializable]
        private class BossPrefabConfig : Pair<BossSheet, AssetReferenceGameObject>
        {
        }

        [System.Serializable]
        private class SerializedBossPrefabDictionary : SerializedDictionary<BossSheet, AssetReferenceGameObject, BossPrefabConfig>
        {
        }

        public struct BossPrefab
        {
            public AssetReference AssetReference;
        }
        #endregion
    }
}
