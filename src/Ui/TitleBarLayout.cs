/*
 * Holds a title bar's localised title text and wires its close button to a supplied callback,
 * replacing any earlier listener on each Initialise call.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class TitleBarLayout : MonoBehaviour
    {
        public LocalizeStringEvent _titleText;
        [SerializeField] private  Button _closeButton;
        
        public void Initialise(Action onCloseButton)
        {     
            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(() => onCloseButton.Invoke());
        }
    }
}
