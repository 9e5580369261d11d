/*
 * Displays a tooltip by writing the given string into its TextMeshPro text field.
 */
using TMPro;
using UnityEngine;

namespace Ixmezo.Ui
{
    public class Tooltip : MonoBehaviour
    {
        [SerializeField] private TMP_Text _tooltipText;

        public void SetText(string tooltipText)
        {
            _tooltipText.SetText(tooltipText);
        }
    }
}
