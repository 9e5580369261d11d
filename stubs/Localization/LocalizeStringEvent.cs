// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent (Unity's Localization package): a component that
// raises OnUpdateString with its string's lookup when enabled and whenever the string, its variables or the locale change.
using System;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEvent<string> m_UpdateString = new UnityEvent<string>();

        [NonSerialized] private LocalizedString m_ListenedString;
        [NonSerialized] private bool m_IsListening;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                StopListening();
                m_StringReference = value;
                if (isActiveAndEnabled)
                {
                    StartListening();
                    Refresh();
                }
            }
        }

        /// <summary>Raised with the looked-up string (wired to a text's setter, as in the inspector).</summary>
        public UnityEvent<string> OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        private void OnEnable()
        {
            StartListening();
            Refresh();
        }

        private void OnDisable() => StopListening();

        private void StartListening()
        {
            if (m_IsListening) return;
            m_IsListening = true;
            m_ListenedString = m_StringReference;
            if (m_ListenedString != null) m_ListenedString.ValueChanged += OnStringChanged;
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void StopListening()
        {
            if (!m_IsListening) return;
            m_IsListening = false;
            if (m_ListenedString != null) m_ListenedString.ValueChanged -= OnStringChanged;
            m_ListenedString = null;
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnStringChanged(IVariable _) => Refresh();

        private void OnLocaleChanged(Locale _) => Refresh();

        private void Refresh()
        {
            if (m_StringReference == null) return;
            m_UpdateString?.Invoke(m_StringReference.GetLocalizedString());
        }
    }
}
