// Stand-in for Unity's UnityEngine.Assertions.Assert: a failed check logs an error through Debug.LogError, as Unity's
// default (non-raising) assertions do.
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }

        /// <summary>
        /// The checks here always run, while Unity's Assert methods are conditional on
        /// UNITY_ASSERTIONS and are removed from non-development builds.
        /// </summary>
        static void Fail(string what, string message)
        {
            string text = "Assertion failed. " + what + (string.IsNullOrEmpty(message) ? "" : "\n" + message);
            if (raiseExceptions) throw new AssertionException(text, message);
            // Unity logs a failed assertion through Debug.LogAssertion, as LogType.Assert, while
            // this stub logs it as an error.
            Debug.LogError(text);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }

        public static void IsNull(object value) => IsNull(value, null);
        public static void IsNull(object value, string message)
        {
            bool isNull = value == null || (value is Object o && o == null);
            if (!isNull) Fail("Value was not Null", message);
        }

        public static void IsNotNull(object value) => IsNotNull(value, null);
        public static void IsNotNull(object value, string message)
        {
            bool isNull = value == null || (value is Object o && o == null);
            if (isNull) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
    }

    public class AssertionException : System.Exception
    {
        public AssertionException(string message, string userMessage) : base(message) { }
    }
}
