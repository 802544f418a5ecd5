/*
 * Marks a field for a custom object drawer, adding nothing beyond an optional label.
 */
namespace CybeVan.Attribute
{
    public class ObjectDefineDrawAttribute : BaseAttribute
    {
        public ObjectDefineDrawAttribute(string label = null) : base(label)
        {
        }
    }
}
