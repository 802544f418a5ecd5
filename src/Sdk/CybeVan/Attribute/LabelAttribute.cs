/*
 * Names a field in the inspector. AttributeUsage limits it to fields, and here the label is
 * required.
 */
using System;

namespace CybeVan.Attribute
{
    /// <summary>
    /// 显示在Inspect面板上的名字
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Field)]
    public class LabelAttribute : BaseAttribute
    {
        public LabelAttribute(string label) : base(label)
        {
        }
    }
}
