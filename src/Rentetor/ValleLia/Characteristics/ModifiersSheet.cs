/*
 * Keeps one modifier set in an asset; GetModifiers hands out that same instance, so a change made
 * through it is seen by every user of the sheet.
 */
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Asset holding one shared modifier set.
    /// </summary>
    [CreateAssetMenu(fileName = "ModifiersSheet", menuName = "ValleLia/Characteristics/ModifiersSheet")]
    public class ModifiersSheet : RentetorScriptableObject
    {
        [SerializeField] private Modifiers _modifiers = new Modifiers();

        public Modifiers GetModifiers => _modifiers;
    }
}
