/*
 * Defines an internal attribute holding an array of flag bytes for classes, fields, parameters and
 * similar targets. The single-byte constructor wraps its argument in a one-element array, and the
 * array constructor stores the reference it is given.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;
        public NullableAttribute(Byte b) => NullableFlags = new[] { b };
        public NullableAttribute(Byte[] b) => NullableFlags = b;
    }
}
