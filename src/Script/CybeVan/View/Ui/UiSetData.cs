/*
 * A serializable pair of a UI name and its prefab, read-only from code, plus a collection type
 * that UiCollection searches by name.
 */
using CybeVan.Core.Tool;
using System;
using UnityEngine;

namespace CybeVan.Ui
{
    /// <summary>
    /// Ui设置数据：名字和预设
    /// </summary>
    [Serializable]
    public class UiSetData
    {
        [SerializeField]
        private string name;

        [SerializeField]
        private GameObject prefab;

        public string Name
        {
            get { return name; }
        }

        public GameObject Prefab
        {
            get { return prefab; }
        }

        [Serializable]
        public class UiSetDataCollection : ArrayTemplate<UiSetData>
        {
        }
    }
}
