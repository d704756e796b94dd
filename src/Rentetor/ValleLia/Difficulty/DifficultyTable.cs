using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    /// <summary>
    /// Settings of type T per difficulty; the ones in use are those of the difficulty the
    /// reference holds.
    /// </summary>
    public abstract class DifficultyTable<T> : RentetorScriptableObject where T : GameplayDifficultySettings
    {
        [SerializeField] protected DifficultySettingReference _currentDifficulty;
        [SerializeField] protected List<T> _settings = new List<T>();

        /// <summary>
        /// The settings of the current difficulty; false when there is no current difficulty or no
        /// settings for it.
        /// </summary>
        protected bool TryGetSettings(out T settings)
        {
            var current = _currentDifficulty.SafeGetObject();
            if (current != null && _settings != null)
            {
                foreach (var item in _settings)
                {
                    if (item != null && item.difficulty == current)
                    {
                        settings = item;
                        return true;
                    }
                }
            }

            settings = null;
            return false;
        }
    }
}
