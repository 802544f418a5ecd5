/*
 * Loads AssetBundles on demand from the app's persistent data folder and keeps them in a cache
 * limited by bytes. InitComponent first unloads all cached bundles. It then waits until a package
 * path is set and parses that package's configs.xml on a thread-pool thread, creating one node per
 * target and per dependency. Down can only load names that this parse registered. Each Down call
 * counts itself as a user on the nodes, loads dependencies before the bundle, and reuses a load
 * already in progress. After its callback, it unloads the bundle if nothing else holds it. When
 * the byte total exceeds the configured megabytes, unheld bundles are evicted smallest first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Xml.Linq;
using System.Threading;
using CybeVan.Core.Tool;
using Assets.Script.CybeVan.Adapter;

namespace CybeVan.Core
{
    public class AssetBundleDownNew : SingletionUnity3d<AssetBundleDownNew>
    {
        /// <summary>
        /// 最大的缓存size MB
        /// </summary>
        [SerializeField]
        private int maxCacheSize = 20;

        /// <summary>
        /// Raised in downAssetBundle by each download's byte count and lowered whenever Down or
        /// removeCaches unloads a bundle.
        /// </summary>
        private int cacheMemorySize; //当前缓存的大小 标准为字节

        private int cacheNumber; //缓存的数量
        /// <summary>
        /// Keyed by target or dependency name and filled by the parse thread while it holds a lock
        /// on this dictionary.
        /// </summary>
        private readonly Dictionary<string, BundleNode> caches = new Dictionary<string, BundleNode>();

        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="overCallBackAction"></param>
        /// <returns></returns>
        public static IEnumerator Down(string name, Action<ICallBackBundleNode> overCallBackAction)
        {

            BundleNode bundleNode;
            // Only this lookup takes the lock the parser holds for the whole parse, so a lookup
            // made during parsing waits until every target is registered. An unknown name ends the
            // coroutine without calling back.
            lock (Instance.caches)
                Instance.caches.TryGetValue(name, out bundleNode);
            if (bundleNode == null)
            {
                yield break;
            }
            var url = "file://" + Application.persistentDataPath + "/" + SystemMessageHandle.PackagePath + "/";
            // refNumber counts the Down calls now using this bundle, and dependRefNumber on a
            // dependency counts users of bundles that need it. Both are raised before any yield,
            // so another call's release step and removeCaches, which both require both counts to
            // be zero, skip these bundles while this call waits.
            bundleNode.refNumber++;
            //每次调用都持有依赖项, 与加载完毕后的释放对应
            if (bundleNode.dependNode != null)
            {
                foreach (string dependMessage in bundleNode.dependNode)
                {
                    Instance.caches[dependMessage].dependRefNumber++;
                }
            }
            if (bundleNode.loadCoroutine != null)
            {
                // Another Down call already started loading this bundle; yielding its Coroutine
                // waits for that load to finish instead of downloading twice.
                yield return bundleNode.loadCoroutine;
                //当前有协程在加载这个 需要等加载完现在的才能进行
            }
            else if (bundleNode.bundle == null)
            {
                //开始加载依赖项
                //先加载依赖
                if (bundleNode.dependNode != null)
                {
                    // Dependencies load one after another, each finished before the next starts,
                    // and all of them before the bundle that needs them.
                    foreach (string dependMessage in bundleNode.dependNode)
                    {
                        BundleNode dependBundle = Instance.caches[dependMessage];

                        if (dependBundle.loadCoroutine != null)
                        {
                            yield return dependBundle.loadCoroutine;
                            //当前有协程在加载这个 需要等加载完现在的才能进行
                        }
                        else if (dependBundle.bundle == null)
                        {
                            // The callback clears loadCoroutine so later callers see the load as
                            // finished. On failure it stores a null bundle, so the next Down for
                            // this name tries the download again.
                            dependBundle.loadCoroutine = Instance.StartCoroutine(Instance.downAssetBundle(url + dependBundle.path,
                                   (bundle, size) =>
                                   {
                                       dependBundle.bundle = bundle;
                                       dependBundle.size = size;
                                       dependBundle.loadCoroutine = null;
                                   }));
                            yield return dependBundle.loadCoroutine;
                        }
                    }
                }

                bundleNode.loadCoroutine = Instance.StartCoroutine(Instance.downAssetBundle(url + bundleNode.path,
                                  (bundle, size) =>
                                  {
                                      bundleNode.bundle = bundle;
                                      bundleNode.size = size;
                                      bundleNode.loadCoroutine = null;
                                  }));
                yield return bundleNode.loadCoroutine;
            }

            // A failed download leaves bundle null, so the callback is skipped and the caller gets
            // no notice.
            if (overCallBackAction != null && bundleNode.bundle != null)
            {
                overCallBackAction(bundleNode);
            }

            //加载完毕 进行释放一系列的操作
            if (bundleNode.dependNode != null)
            {
                // Releases the dependency holds taken at the start. Dependencies are not unloaded
                // here, only by removeCaches or clearCaches.
                foreach (string callBackDependNode in bundleNode.dependNode)
                {
                    Instance.caches[callBackDependNode].dependRefNumber--;
                }
            }

            bundleNode.refNumber--;
            // The bundle is unloaded as soon as its last concurrent user finishes, unless a
            // running Down of another bundle still depends on it. Unload(false) keeps assets
            // already taken from the bundle. Example: two overlapping calls raise refNumber to 2,
            // and only the release that brings it to 0 unloads.
            if (bundleNode != null && bundleNode.bundle != null && bundleNode.refNumber == 0 && bundleNode.dependRefNumber == 0)
            {
                bundleNode.bundle.Unload(false);
                bundleNode.bundle = null;

                Instance.cacheMemorySize -= bundleNode.size;
            }
            // Eviction runs only at the end of a Down call, so the total can exceed the budget
            // while loads are in progress.
            if (Instance.cacheMemorySize > memoryConvertSize(Instance.maxCacheSize))
            {
                    Instance.removeCaches();
            }

        }

        public static void InitComponent()
        {
            // Clearing first unloads and forgets every node before the configuration is parsed
            // again.
            Instance.clearCaches();
            Instance.StartCoroutine(Instance.loadXml());
        }

        protected override void Awake()
        {
            base.Awake();
            // Keeps the loader and its cache alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        protected override void OnDestroy()
        {
            "Not Call this Function".Log();
        }

        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
        }

        private IEnumerator loadXml()
        {
            // Polls once per frame until a package path is known; yielding a plain value waits one
            // frame.
            while (string.IsNullOrEmpty(SystemMessageHandle.PackagePath))
                yield return 1;
            var configPath = Application.persistentDataPath + "/" + SystemMessageHandle.PackagePath +
                             "/configs.xml";
            // When the file is missing, nothing is registered, so every later Down ends
            // immediately.
            if (File.Exists(configPath))
            {
                // XML parsing runs off the main thread; the overload below receives the path as
                // its state object.
                ThreadPool.QueueUserWorkItem(loadXml, configPath);
            }
        }

        private void loadXml(object state)
        {
            string path = state as string;
            XElement root = XElement.Load(path);
            // Expected layout: a targets element holding target elements, each with targetName,
            // augmentationPath, any number of prefab elements and an optional depends element of
            // depend entries.
            XElement targetsNode = root.Element("targets");
            if (targetsNode == null)
                return;

            //预加载和加载所有的Bundle信息 (主线程的Down在解析期间等待)
            lock (Instance.caches)
            foreach (XElement target in targetsNode.Elements("target"))
            {
                //创建一个Bundle节点
                var bundleNode = new BundleNode();
                var targetName = (string) target.Element("targetName");
                if (string.IsNullOrEmpty(targetName))
                {
                    "targetName is error".Log();
                    continue;
                }
                //已作为依赖项加入的, 以识别卡的配置为准
                Instance.caches[targetName] = bundleNode;

                bundleNode.path = (string) target.Element("augmentationPath");

                //对文件名改为小写
                string fileName = Path.GetFileName(bundleNode.path);
                // Only the file name is lowercased and the directory keeps its case. Example:
                // Models/Car.Unity3d becomes Models/car.unity3d.
                fileName = fileName.ToLower();
                if (bundleNode.path.IndexOf('/') >= 0)
                {
                    fileName = Path.GetDirectoryName(bundleNode.path) + "/" + fileName;
                }
                bundleNode.path = fileName;

                foreach (XElement prefab in target.Elements("prefab"))
                {
                    bundleNode.prefabs.Add((string) prefab);
                }
                XElement dependNode = target.Element("depends");
                if (dependNode != null)
                {
                    bundleNode.dependNode = new List<string>();
                    foreach (XElement depend in dependNode.Elements("depend"))
                    {
                        // The depend element's text serves as both the cache key and the download
                        // path of a dependency node.
                        var dependMessage = (string) depend;

                            //总的缓存里没有这个依赖项的缓存 重新添加一个
                            if (!Instance.caches.ContainsKey(dependMessage))
                            {
                                var newNode = new BundleNode();
                                Instance.caches.Add(dependMessage, newNode);

                                newNode.path = dependMessage;
                                // A node created for a dependency gets only the depend's prefab
                                // child; a node that already exists is left unchanged.
                                newNode.prefabs.Add((string) depend.Element("prefab"));
                            }
                            bundleNode.dependNode.Add(dependMessage);
                        
                    }
                }
            }
        }


      
        /// <summary>
        /// Adds the downloaded byte count to cacheMemorySize and the bundle counter before calling
        /// back with the bundle and its size.
        /// </summary>
        private IEnumerator downAssetBundle(string url, Action<AssetBundle, int> callFunc)
        {
            var size = 0;
            AssetBundle bundle;
            using (WWW www = new WWW(url))
            {
                yield return www;
                if (www.error != null)
                {
                    //下载失败也要回调, 以释放加载中的协程
                    ("WWW download:" + www.error).Log();
                    callFunc(null, 0);
                    yield break;
                }

                bundle = www.assetBundle;
                size = www.bytesDownloaded;
                Instance.cacheMemorySize += size;
                Instance.cacheNumber++;
            }
            callFunc(bundle, size);
        }

        /// <summary>
        /// 移除缓存
        /// </summary>
        private void removeCaches()
        {
            // Candidates are loaded bundles that no running Down call holds, either directly or as
            // a dependency.
            var removeQueue = caches.Where(o => o.Value.bundle != null && o.Value.refNumber == 0 && o.Value.dependRefNumber == 0).ToList();

            // Sorted by ascending size, so the smallest bundles are unloaded first.
            removeQueue.Sort(new CacheSortCompare());

            var currentIndex = 0;
            var toIndex = 0;
            var maxSize = memoryConvertSize(maxCacheSize);
            while (cacheMemorySize > maxSize && currentIndex < removeQueue.Count)
            {
                // Each round unloads half of the remaining candidates plus one, and the budget is
                // checked only between rounds. Example: with 10 candidates, the rounds end at
                // index 6, 9 and 10, unloading 6, then 3, then 1.
                toIndex += (removeQueue.Count - toIndex)/2 + 1;
                for (; currentIndex < toIndex; currentIndex++)
                {
                    removeQueue[currentIndex].Value.bundle.Unload(false);
                    removeQueue[currentIndex].Value.bundle = null;
                    cacheMemorySize -= removeQueue[currentIndex].Value.size;
                }
            }
        }

        private static int memoryConvertSize(int msize)
        {
            return msize*1024*1024;
        }

        /// <summary>
        /// 清除所有的缓存
        /// </summary>
        private void clearCaches()
        {
            foreach (var bundleNode in caches.Values)
            {
                if (bundleNode.bundle != null)
                {
                    bundleNode.bundle.Unload(false);
                }
            }
            caches.Clear();
            // After every bundle is unloaded, this releases assets no longer referenced and forces
            // a garbage collection.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Cache entry for one bundle, also handed to Down callers through ICallBackBundleNode.
        /// </summary>
        private class BundleNode : ICallBackBundleNode
        {
            public AssetBundle bundle;
            public List<string> dependNode;
            /// <summary>
            /// Non-null while a download for this node is running; other Down calls wait on it.
            /// </summary>
            public Coroutine loadCoroutine;
            public readonly List<string> prefabs = new List<string>();
            public string path;

            public int refNumber;
            public int dependRefNumber;
            public int size;

            AssetBundle ICallBackBundleNode.Bundle
            {
                get { return bundle; }
            }

            IEnumerable<string> ICallBackBundleNode.Prefabs
            {
                get { return prefabs; }
            }

            IEnumerable<string> ICallBackBundleNode.Depends
            {
                get { return dependNode; }
            }
        }

        private class CacheSortCompare : IComparer<KeyValuePair<string, BundleNode>>
        {
            #region IComparer<KeyValuePair<string, BundleNode>> Members

            public int Compare(KeyValuePair<string, BundleNode> x, KeyValuePair<string, BundleNode> y)
            {
                // Subtracting byte sizes orders entries by ascending size.
                return x.Value.size - y.Value.size;
            }

            #endregion
        } 

        /// <summary>
        /// Read-only view given to Down's callback; Depends is null for a target without a depends
        /// element.
        /// </summary>
        public interface ICallBackBundleNode
        {
            AssetBundle Bundle { get; }
            IEnumerable<string> Prefabs { get; }
            IEnumerable<string> Depends { get; }
        }
    }
}
