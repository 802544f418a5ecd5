/*
 * Keeps named lists of deactivated GameObjects for reuse, up to 50 names. Get returns the stored
 * list itself and raises its use count. When the pool already holds 50 names and Set adds a new
 * one, the less-used half of the entries is destroyed first. Their node objects are then recycled
 * through a static queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CybeVan.Core.Tool
{
    public class GameObjectPool : SingletionUnity3d<GameObjectPool>
    {
        public const int MaxCacheNumber = 50;

        public void Set(string name, List<GameObject> prefab)
        {
            if (prefab == null) return;
            foreach (GameObject gameObject in prefab)
            {
                if(null != gameObject)
                gameObject.gameObject.SetActive(false);
            }
            CacheNode node = null;
            // An existing name keeps its stored list; the objects passed in have already been
            // deactivated but are not stored.
            if (caches.TryGetValue(name, out node))
                return;
            if (caches.Count >= MaxCacheNumber)
                clearCaches();

            // Node objects come from the recycle queue when one is available; a new entry starts
            // with a use count of 1.
            node = nodeCaches.Count > 0 ? nodeCaches.Dequeue(): new CacheNode();
            node.count = 1;
            node.prefab = prefab;
            caches.Add(name,node);
        }
        public List<GameObject> Get(string name)
        {
            CacheNode node = null;
            if (!caches.TryGetValue(name, out node))
                return null;
            //记录取用次数, 清理时先清理少用的
            node.count++;
            return node.prefab;
        }

        private void clearCaches()
        {

            sortList.AddRange(caches);
            sortList.Sort(new CacheNodeSort());

            // After sorting by ascending use count, the first half of the entries is removed,
            // rounding down: 50 entries remove 25.
            for (int i = 0; i < sortList.Count/2; i++)
            {
				foreach (GameObject gameObject in sortList[i].Value.prefab)
				{
					if (null != gameObject)
					{
						Destroy(gameObject);
					}
				}
				sortList[i].Value.prefab.Clear();
                // Clearing the list also empties it for any caller still holding the list returned
                // by Get.
                sortList[i].Value.prefab = null;
				sortList[i].Value.count = 0;
                nodeCaches.Enqueue(sortList[i].Value);
                caches.Remove(sortList[i].Key);
            }
            Resources.UnloadUnusedAssets();
            GC.Collect();
            sortList.Clear();
        }

        protected override void OnDestroy()
        {
            caches.Clear();
            nodeCaches.Clear();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            base.OnDestroy();
        }

        #region Nested type: CacheNode

        private class CacheNode
        {
            public int count;
            public List<GameObject> prefab;
        }

        #endregion

        #region Nested type: CacheNodeSort

        private class CacheNodeSort : IComparer<KeyValuePair<string, CacheNode>>
        {
            #region IComparer<KeyValuePair<string, CacheNode>> Members

            public int Compare(KeyValuePair<string, CacheNode> x, KeyValuePair<string, CacheNode> y)
            {
                return x.Value.count - y.Value.count;
            }

            #endregion
        }

        #endregion

        private Dictionary<string, CacheNode> caches = new Dictionary<string, CacheNode>();
        private List<KeyValuePair<string, CacheNode>> sortList = new List<KeyValuePair<string, CacheNode>>(MaxCacheNumber);

        /// <summary>
        /// Static, so recycled nodes are shared by all pool instances; OnDestroy empties it.
        /// </summary>
        private static Queue<CacheNode> nodeCaches = new Queue<CacheNode>();
    }
}
