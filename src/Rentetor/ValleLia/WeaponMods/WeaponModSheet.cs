using UnityEngine;
using Sirenix.OdinInspector;
using Rentetor.Tools;
#if !SERVER && UNITY_EDITOR
using Rentetor.Tools.SelectedAssets;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModSheet", menuName = "ValleLia/WeaponMods/WeaponModSheet")]
    public class WeaponModSheet : RentetorScriptableObject
    {
        //------GETTERS/SETTERS------//
        public string UniqueId => this.name;

        //------OBJECT------//
        public override string ToString()
        {
            return name.Split('.', System.StringSplitOptions.None)[0];
        }
    }
}
