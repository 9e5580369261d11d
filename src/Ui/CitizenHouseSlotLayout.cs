/*
 * Holds the fill image and index text for a single citizen slot in a house display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ixmezo.Ui
{
    public class CitizenHouseSlotLayout : MonoBehaviour
    {
        public Image _citizenFillImage;
        public TMP_Text _citizenIndexText;
    }
}
