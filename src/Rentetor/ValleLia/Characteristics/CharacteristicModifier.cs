using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Asset changing one characteristic with one operation. Saves keep it by its id, and
    /// <see cref="CharacteristicModifiersTable"/> finds it again.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacteristicModifier", menuName = "ValleLia/Characteristics/CharacteristicModifier")]
    public class CharacteristicModifier : RentetorScriptableObject, IUniqueId
    {
        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private ModifierImplementation _modifier = new ModifierImplementation();

        public string UniqueId => name;
        public Characteristic Characteristic => _characteristic;
        public ModifierImplementation Modifier => _modifier;

        public override string ToString() => name.Split('.')[0];
    }
}
