// Stand-in for TMPro.TMP_Dropdown (TextMeshPro): a list of options and the selected index, raising onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Keeps the options and a clamped selected index and writes the selected text to captionText;
    /// unlike TextMeshPro, options carry no image, and no list ever opens.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        private readonly UnityEvent<int> _onValueChanged = new UnityEvent<int>();

        // The text showing the selected option; set by whoever lays the dropdown out (a scene would).
        public TMP_Text captionText;

        public UnityEvent<int> onValueChanged => _onValueChanged;

        public List<OptionData> options
        {
            get => _options;
            set { _options = value ?? new List<OptionData>(); ShowSelectedOption(); }
        }

        public int value
        {
            get => _value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        public void AddOptions(List<string> optionTexts)
        {
            foreach (string optionText in optionTexts)
                _options.Add(new OptionData(optionText));
            ShowSelectedOption();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            ShowSelectedOption();
        }

        private void SetValue(int input, bool notify)
        {
            int index = _options.Count == 0 ? 0 : Math.Clamp(input, 0, _options.Count - 1);
            if (index == _value) return;
            _value = index;
            ShowSelectedOption();
            if (notify) _onValueChanged.Invoke(index);
        }

        private void ShowSelectedOption()
        {
            if (captionText != null)
                captionText.text = _value < _options.Count ? _options[_value].text : "";
        }
    }
}
