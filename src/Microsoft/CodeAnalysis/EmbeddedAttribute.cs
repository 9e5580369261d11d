/*
 * Declares an empty internal sealed attribute; with no AttributeUsage of its own, the default
 * targets apply.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
