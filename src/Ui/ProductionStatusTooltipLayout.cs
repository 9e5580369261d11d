/*
 * Holds a reference to the text showing the current worker count.
 */
using TMPro;
using UnityEngine;

namespace Ixmezo.Ui
{
    public class ProductionStatusTooltipLayout : MonoBehaviour
    {
        public TMP_Text _currentWorkerText;
    }
}
