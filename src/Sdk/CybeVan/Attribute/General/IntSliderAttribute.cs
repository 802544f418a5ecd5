/*
 * Carries a label and an integer slider range, defaulting to 0 through 100, stored exactly as
 * given.
 */
namespace CybeVan.Attribute.General
{
    public class IntSliderAttribute : BaseAttribute
    {
        public int Max { get; private set; }
        public int Min { get; private set; }

        public IntSliderAttribute(string label, int min = 0, int max = 100
       ) : base(label)
        {
            Max = max;
            Min = min;
        }
    }
}
