namespace CybeVan.Attribute
{
    public class ObjectDefineDrawAttribute : BaseAttribute
    {
        public ObjectDefineDrawAttribute(string label) : base(label)
        {
        }
    }
}
