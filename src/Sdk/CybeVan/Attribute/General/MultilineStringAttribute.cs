/*
 * Carries a label plus a maximum width and a height for drawing a multiline string field,
 * defaulting to -1 and 200.
 */
namespace CybeVan.Attribute.General
{
    public class MultilineStringAttribute : BaseAttribute
    {
        public float MaxWidth { get; private set; }
        public float Height { get; private set; }

        public MultilineStringAttribute(string label = null, float maxwidth = -1, float height = 200
            ) : base(label)
        {
            MaxWidth = maxwidth;
            Height = height;
        }
    }
}
