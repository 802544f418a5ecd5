/*
 * Marks a field to be drawn as a collection of NodeType items. Its flags choose which editing
 * controls the drawer offers, and it can name an update function together with the type that holds
 * it.
 */
using System;

namespace CybeVan.Attribute
{
    public class CollectionAttribute : BaseAttribute
    {
        public Type NodeType { get; private set; }
        public bool IsSupportAdd { get; private set; }
        public bool IsSupportClear { get; private set; }
        public bool IsShowSubItemMenu { get; private set; }
        public bool IsShowAddItemDialog { get; private set; }

        public bool IsAutoUpdate { get; private set; }
        public string UpdataFuncName { get; private set; }
        public Type UpdataFuncInClassType { get; private set; }

        /// <summary>
        /// Adding, clearing, the item menu and the add dialog all default to on, and auto update
        /// defaults to off. For example, a call with only a label and a type gets all four controls
        /// and no update function.
        /// </summary>
        public CollectionAttribute(string label, Type type, bool isSupportAdd = true,
            bool isSuppsortClear = true, bool isSupportSubItemMenu = true, bool isShowAddItemDialog = true,
            bool isAutoUpdate = false, string updataFuncName = null, Type updateFuncInClass = null) : base(label)
        {
            NodeType = type;
            IsSupportAdd = isSupportAdd;
            IsSupportClear = isSuppsortClear;
            IsShowSubItemMenu = isSupportSubItemMenu;
            IsShowAddItemDialog = isShowAddItemDialog;

            IsAutoUpdate = isAutoUpdate;
            UpdataFuncName = updataFuncName;
            UpdataFuncInClassType = updateFuncInClass;

        }
    }
}
