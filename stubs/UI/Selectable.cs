// Stand-in for UnityEngine.UI (Unity's uGUI package): plain components holding their state and raising their events.
// A click is onClick.Invoke(), as the EventSystem would do; nothing is drawn.
// State sits in serialized fields so that Instantiate copies it; the events are fresh on every instance,
// as Unity does not copy listeners added at run time.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }
    }

    public class Button : Selectable
    {
        private readonly UnityEvent _onClick = new UnityEvent();

        public UnityEvent onClick => _onClick;
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool _isOn;
        private readonly UnityEvent<bool> _onValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged => _onValueChanged;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
    }

    public class Slider : Selectable
    {
        [SerializeField] private float _value;
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        private readonly UnityEvent<float> _onValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged => _onValueChanged;

        public float minValue
        {
            get => _minValue;
            set { _minValue = value; SetValue(_value, true); }
        }

        public float value
        {
            get => _value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(float value) => SetValue(value, false);

        private void SetValue(float value, bool notify)
        {
            float clamped = Mathf.Clamp(value, _minValue, _maxValue);
            if (clamped == _value) return;
            _value = clamped;
            if (notify) _onValueChanged.Invoke(clamped);
        }
    }
}
