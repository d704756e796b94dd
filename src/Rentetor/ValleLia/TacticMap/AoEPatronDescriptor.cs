using Rentetor.Tools;
using Rentetor.Tools.Generic;
using Rentetor.Tools.Localization;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Names an area pattern in texts: the localized name the descriptor gives the pattern, else the number of cells
    /// it covers in the cells format. A missing or empty pattern has the no-area text.
    /// </summary>
    [CreateAssetMenu(fileName = "AoEPatronDescriptor", menuName = "ValleLia/TacticMap/AoEPatronDescriptor")]
    public class AoEPatronDescriptor : RentetorScriptableObject
    {
        [SerializeField] private SerializedDictionary<AoEPatron, LocalizedStringHandler> _names =
            new SerializedDictionary<AoEPatron, LocalizedStringHandler>();

        /// <summary>
        /// [COUNT] becomes the number of cells.
        /// </summary>
        [SerializeField, ContextualizedText] private string _cellsFormat = "[COUNT] cells";
        [SerializeField] private string _noArea = string.Empty;

        public AoEPatronDescription GetDescription(AoEPatron patron)
        {
            if (patron.IsNullOrEmpty())
            {
                return new AoEPatronDescription(_noArea);
            }
            if (_names.TryGetValue(patron, out var text) && text != null && !text.IsEmpty)
            {
                return new AoEPatronDescription(text.GetLocalizedString());
            }
            return new AoEPatronDescription(_cellsFormat.Replace("[COUNT]", patron.GetNodesCount().ToString()));
        }
    }
}
