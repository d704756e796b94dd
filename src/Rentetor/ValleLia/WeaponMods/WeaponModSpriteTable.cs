using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Tables;

#if UNITY_EDITOR
using UnityEditor;
using Rentetor.Tools.SelectedAssets;
using Rentetor.Tools.Extensions;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModSpriteTable.asset", menuName = "ValleLia/WeaponMods/WeaponModSpriteTable")]
    public class WeaponModSpriteTable : SpriteTable<WeaponModSheet>
    {
        [System.Serializable]
        private class ModSpritePair : Pair<WeaponModSheet, Sprite>
        {
        }

        [System.Serializable]
        private class ModSpriteMap : SerializedDictionary<WeaponModSheet, Sprite, ModSpritePair>
        {
            public ModSpriteMap() { }
            public ModSpriteMap(System.Collections.Generic.IDictionary<WeaponModSheet, Sprite> dictionary)
                : base(dictionary)
            {
            }

            public ModSpriteMap(System.Collections.Generic.IEqualityComparer<WeaponModSheet> comparer)
                : base(comparer)
            {
            }

            public ModSpriteMap(int capacity)
                : base(capacity)
            {
            }

            public ModSpriteMap(System.Collections.Generic.IEnumerable<System.ValueTuple<WeaponModSheet, Sprite>> enumerable)
                : base(enumerable)
            {
            }

            public ModSpriteMap(System.Collections.Generic.IDictionary<WeaponModSheet, Sprite> dictionary, System.Collections.Generic.IEqualityComparer<WeaponModSheet> comparer)
                : base(dictionary, comparer)
            {
            }

            public ModSpriteMap(int capacity, System.Collections.Generic.IEqualityComparer<WeaponModSheet> comparer)
                : base(capacity, comparer)
            {
            }

            public ModSpriteMap(System.Collections.Generic.IEnumerable<System.ValueTuple<WeaponModSheet, Sprite>> enumerable, System.Collections.Generic.IEqualityComparer<WeaponModSheet> comparer)
                : base(enumerable, comparer)
            {
            }
        }

        [SerializeField]
        private ModSpriteMap _entries;
        [SerializeField]
        private WeaponModDependencyChainsTable _dependencyChainsTable;

        #region SPRITE_TABLE_IMPL
        protected override System.Collections.Generic.IDictionary<WeaponModSheet, Sprite> Dictionary => _entries;

        protected override bool TryGetFallBack(WeaponModSheet key, out Sprite value)
        {
            if (_dependencyChainsTable.IsNull())
                return base.TryGetFallBack(key, out value);

            var fallBack = key;
            while(_dependencyChainsTable.TryGetRequirement(fallBack, out var req))
            {
                if (_entries.TryGetValue(req, out value))
                    return true;

                fallBack = req;
            }

            return base.TryGetFallBack(key, out value);
        }
        #endregion
    }
}
