using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Smart string formatter for ILocalizable values: a placeholder reading one ({SpecialAction}) is written by the
    /// value itself. Other values are left to the next formatters.
    /// </summary>
    public class LocalizableFormatter : FormatterBase
    {
        public override string[] DefaultNames => new[] { "", "localizable" };

        public override bool TryEvaluateFormat(IFormattingInfo formattingInfo)
        {
            if (!(formattingInfo.CurrentValue is ILocalizable localizable))
            {
                return false;
            }
            localizable.WriteLocalization(formattingInfo);
            return true;
        }
    }
}
