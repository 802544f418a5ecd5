/*
 * Base for the inspector attributes. Deriving from Unity's PropertyAttribute lets editor property
 * drawers find fields marked with it, and the constants give shared row height, row spacing,
 * column and indent sizes for drawing.
 */
using UnityEngine;

namespace CybeVan.Attribute
{

    public class BaseAttribute : PropertyAttribute
    {
        /// <summary>
        /// 画出来的默认行高
        /// </summary>
        public const float DrawRowHeight = 18;

   
        /// <summary>
        /// 画出来的默认行间隔
        /// </summary>
        public const float DrawRowLineSpacing = 10;

        /// <summary>
        /// 画出来的默认左边宽度
        /// </summary>
        public const float ColumnSpace = 4;
        /// <summary>
        /// 默认缩进
        /// </summary>
        public const float IndentSpace = 10;

        public string Label { get; private set; }

        /// <summary>
        /// The label is optional and is kept as given, including null.
        /// </summary>
        public BaseAttribute(string label = null)
        {
            this.Label = label;
        }
    }
}
