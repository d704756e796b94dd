/*
 * A party asset whose list value holds its characters' mission configs, optionally replaced at
 * runtime through SetParty, and which tracks spawned CharacterInstance objects in three runtime
 * lists. AllInstances keeps every added unit, Instances is pruned of dead units on each read, and
 * Assists records helpers that AddAssist also puts into both instance lists. Deaths are counted in
 * UnitsTrackedData through KillUnit and can be reverted through ReviveCharacter.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Sirenix.Utilities;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "CharacterParty", menuName = "ValleLia/TacticMap/Characters/CharacterParty")]
    public class CharacterParty : ListValue<CharacterMissionConfig>
    {
        [SerializeField] private Team _team;
        [SerializeField] private UnitsTrackedData _unitsTrackedData;
        [SerializeField] private CharacterList _unselectable;
        [System.NonSerialized] private List<CharacterInstance> _instances;
        [System.NonSerialized] private List<CharacterInstance> _allInstances;
        [System.NonSerialized] private List<CharacterMissionConfig> _overridenEntries;
        [System.NonSerialized] private List<CharacterInstance> _assists;

        #region Properties

        private List<CharacterInstance> Assists => _assists ??= new List<CharacterInstance>(10);

        public List<CharacterInstance> Instances
        {
            get
            {
                _instances ??= new List<CharacterInstance>(100);
                // Dead units are pruned on every read. The loop runs over a pooled list taken from
                // _instances rather than over _instances itself, so KillUnit can remove from
                // _instances without breaking the enumeration.
                using (_instances.Pool(out List<CharacterInstance> instancesToRemove))
                {
                    foreach (CharacterInstance instance in instancesToRemove)
                    {
                        if (instance.Alive == false)
                        {
                            KillUnit(instance);
                        }
                    }
                }

                return _instances;
            }
        }

        public List<CharacterInstance> AllInstances => _allInstances ??= new List<CharacterInstance>(100);
        internal Team Team => _team;
        public CharacterList UnselectableSheets => _unselectable;

        #endregion

        internal void ClearParty()
        {
            Clear();
            ClearInstances();
        }
        /// <summary>
        /// A unit already in Assists is ignored, so repeated calls do not add it twice to any list.
        /// </summary>
        internal void AddAssist(CharacterInstance assist)
        {
            if (Assists.Contains(assist))
            {
                return;
            }
            Assists.Add(assist);
            AddInstance(assist);
        }
        public void RemoveAssist(CharacterInstance assist)
        {
            Assists.Remove(assist);
            Instances.Remove(assist);
            AllInstances.Remove(assist);
        }
        /// <summary>
        /// Assists are added to the destroy list because RemoveAssistsFromInstances may have taken
        /// them out of AllInstances. Null or already destroyed objects are skipped before all three
        /// lists are emptied.
        /// </summary>
        public void ClearInstances()
        {
            using (PoolableList<CharacterInstance> instances = PoolableList<CharacterInstance>.Pool(AllInstances))
            {
                instances.List.AddRange(Assists);
                foreach (CharacterInstance instance in instances.List)
                {
                    if (instance != null && !instance.gameObject.SafeIsUnityNull())
                    {
                        instance.DestroyGO();
                    }
                }
            }

            Instances.Clear();
            AllInstances.Clear();
            Assists.Clear();
        }
        public void AddInstance(CharacterInstance instance)
        {
            Instances.Add(instance);
            AllInstances.Add(instance);
        }
        /// <summary>
        /// Null or an empty list clears the override, so GetValue falls back to the asset's own
        /// list. The override list is reused across calls and is only sized when first created.
        /// </summary>
        public void SetParty(List<CharacterMissionConfig> entries = null)
        {
            _overridenEntries = _overridenEntries ?? new List<CharacterMissionConfig>(entries.SafeCount());
            _overridenEntries.Clear();
            if (entries.IsNullOrEmpty() == false)
            {
                _overridenEntries.AddRange(entries);
            }
        }
        public override List<CharacterMissionConfig> GetValue
        {
            get
            {
                if (_overridenEntries.IsNullOrEmpty() == false)
                {
                    return _overridenEntries;
                }
                else
                {
                    return base.GetValue;
                }
            }
        }
        /// <summary>
        /// Assists are skipped. Because KillUnit does not remove units from AllInstances, a unit
        /// killed earlier still makes this true.
        /// </summary>
        public bool HasAnyoneDied()
        {
            foreach (CharacterInstance instance in AllInstances)
            {
                if (!Assists.Contains(instance) && instance.Alive == false)
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsAnyoneAlive()
        {
            // Reading Instances prunes dead units first, so this counts units still alive,
            // including assists while they remain in the list.
            return Instances.Count > 0;
        }
        public bool IsInParty(CharacterInstance unit)
        {
            return AllInstances.Contains(unit) || Assists.Contains(unit);
        }
        /// <summary>
        /// The unit is re-added after the Instances getter has already pruned dead units. Its Alive
        /// must be true before the next read of Instances, or it is pruned and counted as a death
        /// again.
        /// </summary>
        public void ReviveCharacter(CharacterInstance instance, TacticMapGraph tacticMap, bool revertDieCount = false)
        {
            List<CharacterInstance> instances = Instances;
            if (instances.Contains(instance) == false)
            {
                instances.Add(instance);
            }
            if (revertDieCount)
            {
                _unitsTrackedData.RevertDeath(instance);
            }
        }
        public void RemoveAssistsFromInstances()
        {
            foreach (CharacterInstance assist in Assists)
            {
                Instances.Remove(assist);
                AllInstances.Remove(assist);
            }
        }
        /// <summary>
        /// AllInstances is searched first, then Assists, which still finds assists that
        /// RemoveAssistsFromInstances took out of the instance lists.
        /// </summary>
        public bool TryGetInstance(string id, out CharacterInstance instance)
        {
            foreach (CharacterInstance c in AllInstances)
            {
                if (c.UniqueId == id)
                {
                    instance = c;
                    return true;
                }
            }
            foreach (CharacterInstance assist in Assists)
            {
                if (assist.UniqueId == id)
                {
                    instance = assist;
                    return true;
                }
            }
            instance = null;
            return false;
        }
        public bool IsAssist(CharacterInstance instance)
        {
            return Assists.Contains(instance);
        }
        /// <summary>
        /// Reads the _instances field rather than the Instances property, because the property
        /// getter calls this method. Only a unit still in _instances is removed and counted, so a
        /// second call for the same unit does not count its death twice.
        /// </summary>
        public void KillUnit(CharacterInstance unit)
        {
            if(_instances?.Contains(unit) != true)
            {
                return;
            }
            _instances.Remove(unit);
            _unitsTrackedData.IncrementDeathCount(unit);
        }
    }
}
