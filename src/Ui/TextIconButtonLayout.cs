/*
 * Holds public references to a button, its text label and icon image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class TextIconButtonLayout : MonoBehaviour
    {
        public Button _button;
        public TMP_Text _text;
        public Image _icon;
    }
}
