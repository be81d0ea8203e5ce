#if !NETCOREAPP3_0_OR_GREATER && !NET5_0_OR_GREATER
namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : global::System.Attribute
    {
        public IsReadOnlyAttribute()
        {
        }
    }
}
#endif
