/*
 * A project asset, creatable from the editor menu, that derives from Reference<AttackContext> and
 * adds no members.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AttackContextReference",
        menuName = "ValleLia/TacticMap/Attack/AttackContextReference")]
    public class AttackContextReference : Tools.References.Reference<AttackContext>
    {
    }
}
