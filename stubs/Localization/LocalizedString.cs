// Stand-in for UnityEngine.Localization.LocalizedString (Unity's Localization package): a table and entry reference with
// its named variables. No string tables are shipped, so a lookup gives the entry key, the way Unity shows a missing entry.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Also a variable itself, so it can be nested in another string.
    /// </summary>
    [Serializable]
    public class LocalizedString : IVariable, IEnumerable<KeyValuePair<string, IVariable>>
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        [SerializeField] private Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference
        {
            get => m_TableReference;
            set
            {
                m_TableReference = value;
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set
            {
                m_TableEntryReference = value;
            }
        }

        /// <summary>The variable of that name, or null when the string has none.</summary>
        public IVariable this[string name] => m_Variables.TryGetValue(name, out IVariable variable) ? variable : null;

        /// <summary>Adds a named variable (throws if the name is taken) and returns this string, so it also serves
        /// as a collection initializer and in an expression.</summary>
        public LocalizedString Add(string name, IVariable variable)
        {
            m_Variables.Add(name, variable);
            return this;
        }

        /// <summary>The entry key: no string table holds a translation.</summary>
        public string GetLocalizedString() => m_TableEntryReference.Key ?? "";

        public IEnumerator<KeyValuePair<string, IVariable>> GetEnumerator() => m_Variables.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => GetLocalizedString();
    }
}
