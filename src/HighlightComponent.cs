/*
 * Highlights an object while the pointer is over it or while it is selected, by showing an
 * optional hover object and setting the _isHighlighted shader integer to 1 on each collected
 * material. Hover and selection are tracked apart, so the highlight stays on while either holds
 * and turns off only when both are cleared. The materials come from renderers under
 * _parentToHighlight, collected in Start or again by SetParentToHighlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    public class HighlightComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Filled from Renderer.materials, which in Unity gives per-renderer instances, so the flag
        /// changes only these renderers.
        /// </summary>
        private readonly List<Material> _materialsToHighlight = new List<Material>();
        private static readonly int IS_HIGHLIGHTED = Shader.PropertyToID("_isHighlighted");

        [SerializeField] private Transform _hoverHighlight;
        [SerializeField] private Transform _parentToHighlight;

        private bool _isSelected;
        private bool _isHovered;

        private void Start()
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.gameObject.SetActive(false);
            }
            
            if (_parentToHighlight != null)
            {
	            SetParentToHighlight(_parentToHighlight);
            }
        }

        public void SetParentToHighlight(Transform parentToHighlight)
        {
            _parentToHighlight = parentToHighlight;
            
            // Cleared first so a new parent replaces the old set rather than adding to it.
            _materialsToHighlight.Clear();
            
            var rendererList = _parentToHighlight.GetComponentsInChildren<Renderer>();

            foreach (var renderer in rendererList)
            {
                foreach (Material material in renderer.materials)
                {
                    if (material.HasProperty(IS_HIGHLIGHTED))
                    {
                        _materialsToHighlight.Add(material);
                    }
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;

            // While selected the highlight is already on, so hovering only records the flag.
            if (!_isSelected)
            {
	            ShowHighlight();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            
            if (!_isSelected)
            {
                HideHighlight();
            }
        }

        public void Enable() 
        {
            // Enable and Disable toggle the component and hide the hover object but leave material
            // flags and hover or selection state as they are.
            enabled = true;
            
            if (_hoverHighlight != null)
            {
                _hoverHighlight.gameObject.SetActive(false);
            }
        }

        public void Disable()
        {
            enabled = false;
            
            if (_hoverHighlight != null)
            {
                _hoverHighlight.gameObject.SetActive(false);
            }
        }

        private void ShowHighlight()
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.gameObject.SetActive(true);
            }

            foreach (var material in _materialsToHighlight)
            {
                material.SetInt(IS_HIGHLIGHTED, 1);
            }
        }

        private void HideHighlight()
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.gameObject.SetActive(false);
            }

            foreach (var material in _materialsToHighlight)
            {
                material.SetInt(IS_HIGHLIGHTED, 0);
            }
        }

        public void Select()
        {
            _isSelected = true;
            
            // Under the pointer the highlight is already on, so selecting only records the flag.
            if (!_isHovered)
            {
                ShowHighlight();
            }
        }

        public void Deselect()
        {
            _isSelected = false;
            
            // Deselecting under the pointer keeps the highlight, which the later pointer exit
            // removes.
            if (!_isHovered)
            {
                HideHighlight();
            }
        }
    }
}
