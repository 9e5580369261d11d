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
    /// Also a variable itself, so it can be nested in another string. Its ValueChanged is raised when its table or
    /// entry reference changes or when one of its variables changes (listened to only while someone listens to it).
    /// </summary>
    [Serializable]
    public class LocalizedString : IVariable, IEnumerable<KeyValuePair<string, IVariable>>
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        [SerializeField] private Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();

        [NonSerialized] private Action<IVariable> m_ValueChanged;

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
                m_ValueChanged?.Invoke(this);
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set
            {
                m_TableEntryReference = value;
                m_ValueChanged?.Invoke(this);
            }
        }

        /// <summary>The variable of that name, or null when the string has none.</summary>
        public IVariable this[string name] => m_Variables.TryGetValue(name, out IVariable variable) ? variable : null;

        /// <summary>Adds a named variable (throws if the name is taken) and returns this string, so it also serves
        /// as a collection initializer and in an expression.</summary>
        public LocalizedString Add(string name, IVariable variable)
        {
            m_Variables.Add(name, variable);
            if (m_ValueChanged != null && variable != null)
            {
                variable.ValueChanged += OnVariableChanged;
                m_ValueChanged(this);
            }
            return this;
        }

        /// <summary>The entry key: no string table holds a translation.</summary>
        public string GetLocalizedString() => m_TableEntryReference.Key ?? "";

        public event Action<IVariable> ValueChanged
        {
            add
            {
                bool wasListened = m_ValueChanged != null;
                m_ValueChanged += value;
                if (wasListened || m_ValueChanged == null) return;
                foreach (IVariable variable in m_Variables.Values)
                    if (variable != null) variable.ValueChanged += OnVariableChanged;
            }
            remove
            {
                if (m_ValueChanged == null) return;
                m_ValueChanged -= value;
                if (m_ValueChanged != null) return;
                foreach (IVariable variable in m_Variables.Values)
                    if (variable != null) variable.ValueChanged -= OnVariableChanged;
            }
        }

        private void OnVariableChanged(IVariable variable) => m_ValueChanged?.Invoke(this);

        public IEnumerator<KeyValuePair<string, IVariable>> GetEnumerator() => m_Variables.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => GetLocalizedString();
    }
}
