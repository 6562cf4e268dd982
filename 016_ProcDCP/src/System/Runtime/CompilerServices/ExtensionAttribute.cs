/*
 * Declares the attribute the C# compiler needs to compile extension methods.
 */
using System;

namespace System.Runtime.CompilerServices
{
	#region ExtensionAttribute Class
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class ExtensionAttribute : Attribute
	{
	}
	#endregion
}
