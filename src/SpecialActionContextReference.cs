/*
 * Asset holding a shared SAContext through the Reference base, creatable from the asset menu.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpecialActionContextReference", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionContextReference")]
    public class SpecialActionContextReference : Reference<SAContext>
    {
    }
}
