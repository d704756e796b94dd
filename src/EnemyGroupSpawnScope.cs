/*
 * Reorders the enemies spawned inside a scope by priority. Pool records how many instances the
 * enemy party holds at that moment. Dispose then takes every instance appended after that count,
 * removes them, sorts them by descending sheet priority and appends them back, so earlier entries
 * keep their place.
 */
using Rentetor.ValleLia.Characters;
using System;
using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    public class EnemyGroupSpawnScope : IDisposable, IPoolable
    {
        private int _recordedCount = -1;
        private CharacterParty _enemyParty;

        public static EnemyGroupSpawnScope Pool(CharacterParty enemyParty)
        {
            EnemyGroupSpawnScope scope = StaticPooler<EnemyGroupSpawnScope>.Get();
            scope._enemyParty = enemyParty;
            scope.Init();
            return scope;
        }

        public void Dispose()
        {
            // Example: with 3 recorded and 6 now present, entries 3 to 5 are reordered. A count of
            // -1 means no group was recorded, so nothing happens.
            if(_recordedCount >= 0 && _recordedCount < _enemyParty.AllInstances.Count)
                OrderLatestSpawnedEnemyGroup();

            // Setting the count back to -1 makes a second Dispose, for example through
            // ResetElement, do nothing.
            _recordedCount = -1;
        }

        public void Prepare()
        { }

        public void ResetElement()
        {
            Dispose();
        }

        void Init()
        {
            _recordedCount = _enemyParty.AllInstances.Count;
        }

        void OrderLatestSpawnedEnemyGroup()
        {
            using(PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> instances))
            {
                for(int i = _recordedCount, cnt = _enemyParty.AllInstances.Count; i < cnt; i++)
                    instances.Add(_enemyParty.AllInstances[i]);
                _enemyParty.AllInstances.RemoveRange(instances);
                
                // Negating the comparison puts the highest priority first. List.Sort is not
                // stable, so entries with equal priority may change order.
                instances.Sort((a, b) => -a.EnemySheet.Priority.CompareTo(b.EnemySheet.Priority));
            
                _enemyParty.AllInstances.AddRange(instances);
            }
        }
    }
}
