/*
 * Writes the application version, prefixed with v, into its text once on Awake; Update does
 * nothing.
 */
using Ixmezo.Events;
using TMPro;
using UnityEngine;

namespace Ixmezo.Ui
{
    public class VersionScreenLayout : MonoBehaviour
    {
        [SerializeField] private TMP_Text _versionText;

        void Awake()
        {
            _versionText.SetText("v" + Application.version);
        }

        void Update()
        {
            
        }
    }
}
