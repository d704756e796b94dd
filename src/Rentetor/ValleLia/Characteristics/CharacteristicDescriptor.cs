using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Writes a characteristic into description texts as a link keyed by its id, so the text can
    /// open the characteristic's tooltip.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacteristicDescriptor", menuName = "ValleLia/Characteristics/CharacteristicDescriptor")]
    public class CharacteristicDescriptor : RentetorScriptableObject
    {
        /// <summary>
        /// [ID] becomes the characteristic id, [NAME] its display name.
        /// </summary>
        [SerializeField, ContextualizedText] private string _format = "<link=\"[ID]\">[NAME]</link>";

        /// <summary>
        /// An empty text for a null characteristic.
        /// </summary>
        public string Contextualize(Characteristic characteristic)
        {
            if (characteristic == null)
            {
                return string.Empty;
            }

            return _format.Replace("[ID]", characteristic.UniqueId).Replace("[NAME]", characteristic.DisplayName);
        }
    }
}
