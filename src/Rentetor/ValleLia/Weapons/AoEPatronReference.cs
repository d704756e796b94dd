using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// Shared slot holding an area pattern (e.g. one that overrides the weapons' areas while it is set).
    /// </summary>
    [CreateAssetMenu(fileName = "AoEPatronReference", menuName = "ValleLia/Weapons/AoEPatronReference")]
    public class AoEPatronReference : Reference<AoEPatron>
    {
    }
}
