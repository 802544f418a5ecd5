/*
 * Wraps a serialized List so it can be stored as a field while code indexes, counts and enumerates
 * it. Subclasses such as UiSetDataCollection give it a concrete serializable type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CybeVan.Core.Tool
{
    /// <summary>
    /// 可序列化的集合模板
    /// </summary>
    [Serializable]
    public class ArrayTemplate<T> : IEnumerable<T>
    {
        [SerializeField]
        protected List<T> collection = new List<T>();

        /// <summary>
        /// 数量
        /// </summary>
        public int Count
        {
            get { return collection.Count; }
        }

        public T this[int index]
        {
            get { return collection[index]; }
            set { collection[index] = value; }
        }

        /// <summary>
        /// 对每一项执行
        /// </summary>
        public void WhileRun(Action<T> action)
        {
            // Count is read on every pass, so items that the action adds to the list are visited
            // too.
            for (int i = 0; i < collection.Count; i++)
                action(collection[i]);
        }

        /// <summary>
        /// 随机获取一个满足条件的项，没有时返回默认值
        /// </summary>
        public T GetRandom(Func<T, bool> match)
        {
            List<T> matched = new List<T>();
            foreach (T item in collection)
            {
                if (match(item))
                    matched.Add(item);
            }
            // The upper bound of the int Random.Range is exclusive, so three matches give an index
            // of 0, 1 or 2. With no match, the result is default(T), which is null for classes.
            return matched.Count == 0 ? default(T) : matched[UnityEngine.Random.Range(0, matched.Count)];
        }

        public IEnumerator<T> GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
