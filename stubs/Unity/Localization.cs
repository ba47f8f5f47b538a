// Stand-in for the Localization package: string tables that the host fills in
// LocalizationSettings.StringTables (table, then entry, then text), LocalizedString, and
// LocalizeStringEvent, which hands the resolved text to OnUpdateString when its reference is set.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public LocalizedString(string tableReference, string tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public string TableReference { get; }
        public string TableEntryReference { get; }

        public string GetLocalizedString()
        {
            return LocalizationSettings.StringTables.TryGetValue(TableReference, out Dictionary<string, string> table)
                && table.TryGetValue(TableEntryReference, out string text)
                ? text
                : $"No translation found for '{TableEntryReference}' in {TableReference}";
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        /// <summary>
        /// Here a plain dictionary the host fills, from table name to entry key to text; in the
        /// package, StringTables is a LocalizedStringDatabase that loads its tables itself.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, string>> StringTables = new Dictionary<string, Dictionary<string, string>>();
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        private LocalizedString _stringReference;

        public UnityEvent<string> OnUpdateString = new UnityEvent<string>();

        public LocalizedString StringReference
        {
            get => _stringReference;
            set
            {
                _stringReference = value;
                RefreshString();
            }
        }

        private void RefreshString()
        {
            if (_stringReference != null)
            {
                OnUpdateString.Invoke(_stringReference.GetLocalizedString());
            }
        }
    }
}
