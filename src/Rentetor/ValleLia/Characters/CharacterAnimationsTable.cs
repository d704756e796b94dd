using System;
using System.Collections.Generic;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// The named animations of one character layer, weapon or effect, loaded through Addressables under its id (the
    /// asset name). Names match ignoring case. A name the table lacks is looked up in the fallback table, when one is
    /// set (e.g. a costume table falling back on the plain one).
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterAnimationsTable", menuName = "ValleLia/Characters/CharacterAnimationsTable")]
    public class CharacterAnimationsTable : RentetorScriptableObject
    {
        /// <summary>
        /// Ids of the tables loaded so far, offered by the inspector's table pickers.
        /// </summary>
        private static readonly SortedSet<string> LoadedIds = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

        [SerializeField] private List<MsAnimation> _animations = new List<MsAnimation>();
        [SerializeField] private CharacterAnimationsTable _fallback;
        [SerializeField] private float _frameDuration = Tick.FrameDuration;

        public string Id => name;

        /// <summary>
        /// Seconds each sprite of the table's animations is shown.
        /// </summary>
        public float FrameDuration => _frameDuration;

        #region Loading

        public static AsyncOperationHandle<CharacterAnimationsTable> LoadAsync(string id)
        {
            LoadedIds.Add(id ?? string.Empty);
            return Addressables.LoadAssetAsync<CharacterAnimationsTable>(id);
        }

        /// <summary>
        /// Whether a table is registered under the id; waits for the catalogue's answer.
        /// </summary>
        public static bool Exists(string id)
        {
            var operation = GetExistsAsyncOperation(id);
            operation.WaitForCompletion();
            return CheckAndReleaseExistsAsyncOperation(operation);
        }

        /// <summary>
        /// Looks up the locations of the tables registered under the id; give the handle to
        /// CheckAndReleaseExistsAsyncOperation once it is done.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> GetExistsAsyncOperation(string id) =>
            Addressables.LoadResourceLocationsAsync(id, typeof(CharacterAnimationsTable));

        /// <summary>
        /// Whether the look-up found a table, releasing its handle.
        /// </summary>
        public static bool CheckAndReleaseExistsAsyncOperation(AsyncOperationHandle<IList<IResourceLocation>> operation)
        {
            bool exists = operation.Status == AsyncOperationStatus.Succeeded && operation.Result != null && operation.Result.Count > 0;
            Addressables.Release(operation);
            return exists;
        }

        public static IEnumerable<ValueDropdownItem<string>> GetValueDropdownPrefixTable()
        {
            foreach (string id in LoadedIds)
            {
                yield return new ValueDropdownItem<string>(id, id);
            }
        }

        #endregion

        #region Animations

        /// <summary>
        /// The table's own animation of that name, or null.
        /// </summary>
        public MsAnimation GetAnimNoFallback(string animName)
        {
            foreach (var anim in _animations)
            {
                if (anim != null && string.Equals(anim.Name, animName, StringComparison.OrdinalIgnoreCase))
                {
                    return anim;
                }
            }
            return null;
        }

        /// <summary>
        /// The table's animation of that name, else the fallback table's; null when neither has it.
        /// </summary>
        public MsAnimation GetAnim(string animName)
        {
            var anim = GetAnimNoFallback(animName);
            if (anim == null && _fallback != null && _fallback != this)
            {
                anim = _fallback.GetAnim(animName);
            }
            return anim;
        }

        #endregion
    }
}
