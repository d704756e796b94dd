using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// A value that writes itself into the smart strings whose placeholders read it (through LocalizableFormatter).
    /// </summary>
    public interface ILocalizable
    {
        void WriteLocalization(IFormattingInfo formattingInfo);
    }
}
