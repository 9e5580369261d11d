// Stand-in for UnityEngine.Assertions (Unity's engine core): a failed assertion is logged as
// LogType.Assert.
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Each failed check is logged through Debug.LogAssertion and never throws; unlike Unity, where
    /// these calls compile only under UNITY_ASSERTIONS, they always run.
    /// </summary>
    public static class Assert
    {
        private static void Fail(string message, string userMessage)
        {
            Debug.LogAssertion(userMessage == null ? "Assertion failure. " + message : $"Assertion failure. {message}\n{userMessage}");
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Fail("Value was False", message);
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition) Fail("Value was True", message);
        }

        public static void IsNull<T>(T value, string message = null) where T : class
        {
            if (!IsNullValue(value)) Fail($"Value was not Null: {value}", message);
        }

        public static void IsNotNull<T>(T value, string message = null) where T : class
        {
            if (IsNullValue(value)) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are not equal. Expected: {expected} == {actual}", message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are equal. Expected: {expected} != {actual}", message);
        }

        private static bool IsNullValue(object value) => value == null || (value is Object unityObject && !unityObject);
    }
}
