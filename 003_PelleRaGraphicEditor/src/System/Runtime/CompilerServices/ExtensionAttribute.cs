/*
 * Provides the attribute type the C# compiler marks extension methods, like ScaleHelper's, with.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        {
        }
    }
}
