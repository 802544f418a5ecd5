/*
 * Carries a label and a float slider range, defaulting to 0 through 1; both bounds are stored
 * exactly as given.
 */
namespace CybeVan.Attribute.General
{
    public class FloatSliderAttribute : BaseAttribute
    {
        public float Min { get; private set; }
        public float Max { get; private set; }

        public FloatSliderAttribute(string label, float min = 0, float max = 1
        ) : base(label)
        {
            Min = min;
            Max = max;
        }
    }
}
