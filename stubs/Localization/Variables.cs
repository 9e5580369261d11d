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

    /// <summary>A variable holding a value of type T.</summary>
    [Serializable]
    public class Variable<T> : IVariable
    {
        [SerializeField] private T m_Value;

        public event Action<IVariable> ValueChanged;

        public T Value
        {
            get => m_Value;
            set
            {
                if (Equals(m_Value, value)) return;
                m_Value = value;
                PersistentVariablesSource.OnValueChanged(this, () => ValueChanged?.Invoke(this));
            }
        }
    }

    [Serializable]
    public class IntVariable : Variable<int>
    {
    }

    [Serializable]
    public class FloatVariable : Variable<float>
    {
    }

    [Serializable]
    public class StringVariable : Variable<string>
    {
    }
}
