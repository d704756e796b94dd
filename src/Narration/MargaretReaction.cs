/*
 * Base for reaction assets. A random line is returned only when the line list is non-empty and the
 * subclass's IsValid accepts; otherwise line is null and the result is false.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Narration
{
public abstract class MargaretReaction : RentetorScriptableObject
{
    [SerializeField] private List<LocalizedStringHandler> _lines;

    protected abstract bool IsValid();

    public bool TryGetLine(out LocalizedStringHandler line)
    {
        if(!_lines.IsNullOrEmpty() && IsValid())
        {
            line = _lines.Random();
            return true;
        }

        line = null;
        return false;
    }
}
}
