// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent (Unity's Localization package): a component that
// holds its localized string.
namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                m_StringReference = value;
            }
        }
    }
}
