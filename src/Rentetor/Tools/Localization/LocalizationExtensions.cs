using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Helpers over the localization tables and smart strings.
    /// </summary>
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Formats a smart string whose placeholders name the dictionary's keys: "{HP}/{HPMax}" with HP = 30 and
        /// HPMax = 120 gives "30/120".
        /// </summary>
        public static string LFormatSmart<TValue>(this string format, IDictionary<string, TValue> values)
        {
            EnsureFormatters();
            return Smart.Default.Format(format, values);
        }

        /// <summary>Writes a smart format read from <paramref name="value"/> ("{DisplayName}"); nothing for no value.</summary>
        public static void WriteFormat(this IFormattingInfo formattingInfo, object value, string format)
        {
            if (value == null)
            {
                return;
            }
            formattingInfo.Write(Smart.Default.Format(format, value));
        }

        /// <summary>The keys of the table collection, when the string tables hold it.</summary>
        public static bool TryGetSharedTable(this TableReference table, out SharedTableData data)
        {
            data = table.ReferenceType == TableReference.Type.Empty ? null : LocalizationSettings.StringDatabase.GetTable(table)?.SharedData;
            return data != null;
        }

        /// <summary>A reference to the entry by its id.</summary>
        public static TableEntryReference GetReference(this SharedTableData.SharedTableEntry entry) => entry.Id;

        public static T SafeGetVariable<T>(this LocalizeStringVariable variable) where T : class, IVariable =>
            variable != null ? variable.GetVariable<T>() : null;

        public static void SafeSetPersistentVariable(this LocalizeStringVariable variable, IVariable value)
        {
            if (variable != null)
            {
                variable.SetPersistentVariable(value);
            }
        }

        /// <summary>Adds the project's smart string formatters to the shared formatter, once.</summary>
        internal static void EnsureFormatters()
        {
            var formatter = Smart.Default;
            if (!formatter.FormatterExtensions.Exists(extension => extension is LocalizableFormatter))
            {
                formatter.AddExtensions(new LocalizableFormatter());
            }
        }
    }
}
