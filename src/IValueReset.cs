/*
 * Internal contract for types that restore their values through a parameterless Reset.
 */
namespace CybeVan.Core.Tool
{
    internal interface IValueReset
    {
        void Reset();
    }
}
