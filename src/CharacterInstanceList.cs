using Rentetor.Tools.References;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;
using DTTools;
using UnityEngine.Tilemaps;
using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Project asset holding a list of character instances; all list behaviour comes from
    /// ListValue.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterInstanceList", menuName = "ValleLia/TacticMap/Characters/CharacterInstanceList")]
    public class CharacterInstanceList : ListValue<CharacterInstance>
    {
    }
}
