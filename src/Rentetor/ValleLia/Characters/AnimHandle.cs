using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// Names one animation (Id) of an animations table that the subclass names (GetTableId). The
    /// table is loaded with LoadTable (or at once, when an animation is asked before it is) and
    /// released with ReleaseTable.
    /// </summary>
    [Serializable]
    public abstract class AnimHandle
    {
        [SerializeField] private string _id = "";

        [NonSerialized] private AsyncOperationHandle<CharacterAnimationsTable> _tableLoadOperation;
        [NonSerialized] private string _loadedTableId;

        /// <summary>
        /// Name of the animation in the table.
        /// </summary>
        public string Id
        {
            get => _id;
            protected set => _id = value;
        }

        protected abstract string GetTableId();

        /// <summary>
        /// Loads the table once; a later call for the same table gives the same operation.
        /// </summary>
        public AsyncOperationHandle<CharacterAnimationsTable> LoadTable()
        {
            string tableId = GetTableId();
            if (_tableLoadOperation.IsValid() && _loadedTableId == tableId)
            {
                return _tableLoadOperation;
            }

            ReleaseTable();
            _loadedTableId = tableId;
            _tableLoadOperation = CharacterAnimationsTable.LoadAsync(tableId);
            return _tableLoadOperation;
        }

        public void ReleaseTable()
        {
            if (_tableLoadOperation.IsValid())
            {
                Addressables.Release(_tableLoadOperation);
            }
            _tableLoadOperation = default;
            _loadedTableId = null;
        }

        /// <summary>
        /// Reloads a held table when the table id has changed since it was loaded.
        /// </summary>
        protected void RefreshTable()
        {
            if (_tableLoadOperation.IsValid() && _loadedTableId != GetTableId())
            {
                LoadTable();
            }
        }

        /// <summary>
        /// The animation's first facing, null when the table lacks the animation.
        /// </summary>
        public virtual OrientedMsAnimation GetOrientedAnim()
        {
            MsAnimation anim = GetAnim();
            return anim == null || anim.OrientedAnims.Count == 0 ? null : anim.OrientedAnims[0];
        }

        public List<Sprite> GetSprites()
        {
            return GetOrientedAnim()?.Sprites;
        }

        protected MsAnimation GetAnim()
        {
            CharacterAnimationsTable table = LoadTable().WaitForCompletion();
            return table == null ? null : table.GetAnim(_id);
        }
    }
}
