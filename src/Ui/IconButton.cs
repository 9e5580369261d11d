/*
 * Plain holder exposing a button's icon image and overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class IconButton : MonoBehaviour
    {
        public Image _icon;
        public RectTransform _buttonOverlay;
    }
}
