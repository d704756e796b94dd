/*
 * Looks up a localized reaction line for a special action proxy. A proxy for which IsNull is true
 * returns false with the default entry instead of reaching the dictionary lookup.
 */
using Rentetor.Tools.Generic;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Narration
{
public class StrategicAssetMargaretReactionTable : RentetorScriptableObject
{
    [SerializeField] private SerializedDictionary<SpecialActionProxy, LocalizedStringHandler> _entries;

    public bool TryGetEntry(SpecialActionProxy asset, out LocalizedStringHandler entry)
    {
        if(asset.IsNull())
        {
            entry = default;
            return false;
        }
        return _entries.TryGetValue(asset, out entry);
    }
}
}
