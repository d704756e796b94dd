// Stand-in for SmartFormat's entry point (UnityEngine.Localization.SmartFormat): the shared formatter, the one the
// string database formats its strings with.
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization.SmartFormat
{
    public static class Smart
    {
        public static SmartFormatter Default => LocalizationSettings.StringDatabase.SmartFormatter;
    }
}
