using System.Collections.Generic;
using Rentetor.Tools.Generic;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// The icon of each weapon system; a system without its own icon gets the fallback, when one is set.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSystemSpriteTable", menuName = "ValleLia/Weapons/WeaponSystemSpriteTable")]
    public class WeaponSystemSpriteTable : SpriteTable<WeaponSystem>
    {
        [SerializeField] private SerializedDictionary<WeaponSystem, Sprite> _entries =
            new SerializedDictionary<WeaponSystem, Sprite>();

        protected override IDictionary<WeaponSystem, Sprite> Dictionary => _entries;
    }
}
