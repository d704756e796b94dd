/*
 * List asset of special actions, creatable from the asset menu; the range view uses one to choose
 * its positive-effect AoE view.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpecialActionProxyList", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionProxyList")]
    public class SpecialActionProxyList : Values.ListValue<SpecialActionProxy>
    {
    }
}
