using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;

#if !SERVER && UNITY_EDITOR
using UnityEditor;
using Rentetor.Tools.SelectedAssets;
using Rentetor.Tools.SelectedAssets.Extensions;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModsTable", menuName = "ValleLia/WeaponMods/WeaponModsTable")]
    public class WeaponModsTable : RentetorScriptableObject
    {
        [SerializeField]
        private List<WeaponModSheet> _entries;

        public bool TryGetWeaponMod(string uniqueId, out WeaponModSheet sheet)
        {
            foreach(var m in _entries)
            {
                if(m.UniqueId == uniqueId)
                {
                    sheet = m;
                    return true;
                }
            }

            sheet = null;
            return false;
        }

        public void FillById(List<string> ids, List<WeaponModSheet> sheets)
        {
            foreach(var id in ids)
            {
                if(id.IsNullOrEmpty())
                    continue;

                if(this.TryGetWeaponMod(id, out var sheet))
                    sheets.Add(sheet);
            }
        }

        public void Fill(List<WeaponModSheet> sheets)
        {
            sheets.AddRange(_entries);
        }
    }
}
