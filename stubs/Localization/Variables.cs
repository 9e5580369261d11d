// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables (Unity's Localization package): variables that
// hold a value for a localized string and tell it when the value changes.
using System;
using UnityEngine.Localization.SmartFormat.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    /// <summary>A named argument of a localized string; raises ValueChanged when its value changes.</summary>
    public interface IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    [Serializable]
    public class IntVariable : IVariable
    {
        [SerializeField] private int m_Value;

        public event Action<IVariable> ValueChanged;

        public int Value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                PersistentVariablesSource.OnValueChanged(this, () => ValueChanged?.Invoke(this));
            }
        }
    }

    [Serializable]
    public class FloatVariable : IVariable
    {
        [SerializeField] private float m_Value;

        public event Action<IVariable> ValueChanged;

        public float Value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                PersistentVariablesSource.OnValueChanged(this, () => ValueChanged?.Invoke(this));
            }
        }
    }

    [Serializable]
    public class StringVariable : IVariable
    {
        [SerializeField] private string m_Value;

        public event Action<IVariable> ValueChanged;

        public string Value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                PersistentVariablesSource.OnValueChanged(this, () => ValueChanged?.Invoke(this));
            }
        }
    }
}
