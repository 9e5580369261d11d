// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables (Unity's Localization package): variables that
// hold a value for a localized string.
using System;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    /// <summary>A named argument of a localized string.</summary>
    public interface IVariable
    {
    }

    /// <summary>A variable holding a value of type T.</summary>
    [Serializable]
    public class Variable<T> : IVariable
    {
        [SerializeField] private T m_Value;

        public T Value
        {
            get => m_Value;
            set
            {
                m_Value = value;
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
