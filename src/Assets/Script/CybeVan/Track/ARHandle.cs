/*
 * Shows one of several ARScene objects on a Vuforia image target and hides it again when the
 * target is found or lost, picking the scene through an IARSceneSelect strategy. Awake registers
 * this component as the target's trackable event handler. Outside AssetBundle mode, Awake also
 * makes every direct child an ARScene. A found status starts the loadScenes coroutine. In
 * AssetBundle mode it first fills scenes from GameObjectPool or a download, then re-reads the live
 * status to open or close a scene. Update watches the shared TrackResultCache.ImageLock flag and
 * enables or disables the target to match it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using CybeVan.Attribute;
using CybeVan.Scene;
using CybeVan.Core.Tool;
using System.Linq;

namespace CybeVan.Track
{
    [AddComponentMenu("CybeVan/Track/默认识别卡")]
    public class ARHandle : CybeVan.Core.ARMonoBehaviour, ITrackableEventHandler,IARSceneSelect
    {
        /// <summary>
        /// Static initializers run in textual order, so Find, Lost and Release take three
        /// consecutive ids, each one past the shared GlobalSubject.MaxMessageFlagId counter at load
        /// time.
        /// </summary>
        public static readonly int NotifyFlagFindTrackImage = GlobalSubject.MaxMessageFlagId = GlobalSubject.MaxMessageFlagId + 1;
        public static readonly int NotifyFlagLostTrackImage = GlobalSubject.MaxMessageFlagId = GlobalSubject.MaxMessageFlagId + 1;
        public static readonly int NotifyFlagReleaseAutoLock = GlobalSubject.MaxMessageFlagId = GlobalSubject.MaxMessageFlagId + 1;
        [SerializeField]
        [Label("是否自动锁定")]
        private bool isAutoLock = false;
        [SerializeField]
        [Label("是否只锁定自己")]
        private bool isAutoOnlySelf = false;
        [SerializeField]
        [Label("是否锁定到屏幕中间")]
        private bool isLockScreenCenter = false;
        [SerializeField]
        [Label("是否在锁定后一直面向摄像机且在屏幕中心")]
        private bool isLockCenterAndForwarCamera = false;
        [SerializeField]
        [Label("选择场景模式")]
        protected ARSceneSelectMode mode = ARSceneSelectMode.Normal;
        /// <summary>
        /// Candidate scenes for this target: filled from children in Awake or, in AssetBundle mode,
        /// by loadScenes, and emptied into the pool by closeScene.
        /// </summary>
        protected List<ARScene> scenes = new List<ARScene>();
        [SerializeField]
        [Label("是否是AssetBundler加载")]
        private bool isAssetBundleMode = false;
        protected ARScene activeScene;
        /// <summary>
        /// Strategy openScene calls to choose a scene; setSceneSelect assigns it, and by default it
        /// is this object's explicit IARSceneSelect.GetScene.
        /// </summary>
        protected IARSceneSelect sceneSelect;
        protected TrackableBehaviour imageTarget;
        /// <summary>
        /// Incremented on every found-type state change; Sequence mode uses it to rotate through
        /// the scenes.
        /// </summary>
        protected int showCount = 0;

        protected Coroutine loadCoroutine = null;
        /// <summary>
        /// 场景是否正在加载 (加载可能在StartCoroutine返回前就已结束)
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        /// 设置仅仅锁定自己
        /// </summary>
        /// <param name="self">true：仅仅锁定自己</param>
        /// <returns></returns>
        public bool SetLockSelf(bool self)
        {
            isAutoOnlySelf = self;
            return isAutoOnlySelf;
        }

        /// <summary>
        /// 当发现其他识别卡的时候
        /// </summary>
        public virtual void FindOtherImageTarget()
        {
            // If this target is itself the last one found, nothing changes; otherwise openScene
            // re-runs the scene choice.
            if (TrackResultCache.Instance.LastFindImageTarget == this)
                return;

            openScene();
        }

        /// <summary>
        /// 当丢失其他卡片的时候
        /// </summary>
        public virtual void LostOtherImageTarget()
        {
            openScene();
        }

        /// <summary>
        /// 切换到新场景
        /// </summary>
        /// <param name="newScene"></param>
        public virtual void SwapScene(ARScene newScene)
        {
            // Only a scene already in this handler's list is accepted; a null or foreign scene
            // leaves the active scene as it is.
            if (scenes.Any(o => o == newScene))
            {
                if (newScene != null)
                {
                    if (activeScene != null)
                    {
                        activeScene.Close();
                    }

                    newScene.Open();
                    activeScene = newScene;
                }
            }
        }

        #region implemented abstract members of ARMonoBehaviour

        /// <summary>
        /// 识别图名称
        /// </summary>
        public string TrackImageName
        {
            get
            {
                // Depends on Awake having found an image target component; imageTarget is null
                // otherwise.
                return imageTarget.TrackableName;
            }
        }

        protected override void Awake()
		{
			base.Awake();
			CybeVanLogger.Log(Application.persistentDataPath);
            // closeScene and loadScenes use imageTarget without a null check, so this component
            // expects an image target on the same object.
            imageTarget = GetComponent<ImageTargetAbstractBehaviour>();

            if (imageTarget != null)
                imageTarget.RegisterTrackableEventHandler(this);

            // Runs before scenes are gathered, so a subclass can install its own selector by
            // overriding setSceneSelect.
            setSceneSelect();

            if (scenes == null)
                scenes = new List<ARScene>();

            // In AssetBundle mode the list starts empty and loadScenes fills it on the first
            // detection.
            if (!isAssetBundleMode)
            {
                // Every direct child becomes a scene, in child order; an ARScene component is
                // added where missing.
                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);

                    ARScene scene = child.GetComponent<ARScene>();

                    if (scene == null)
                    {
                        scene = child.gameObject.AddComponent<ARScene>();
                    }

                    scene.Init(this);
                    scenes.Add(scene);
                }
            }
        }

        /// <summary>
        /// 识别状态改变
        /// </summary>
        /// <param name="previousStatus">Previous status.</param>
        /// <param name="newStatus">New status.</param>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {

            // DETECTED, TRACKED and EXTENDED_TRACKED count as found; every other status closes the
            // scene.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                showCount++;

                // A detection that arrives mid-load still bumps showCount and notifies; the
                // running coroutine's final status check decides what opens.
                if (!isLoading)
                    loadCoroutine = StartCoroutine(loadScenes());
                // The release-lock notification goes out before the found notification.
                GlobalSubject.Notify(this, NotifyFlagReleaseAutoLock);
                GlobalSubject.Notify(this, NotifyFlagFindTrackImage);
            }
            else
            {
                // Listeners hear about the loss only after the scene has been closed.
                closeScene();
                GlobalSubject.Notify(this, NotifyFlagLostTrackImage);

            }
        }

        /// <summary>
        /// 设置场景选择器
        /// </summary>
        protected virtual void setSceneSelect()
        {
            sceneSelect = this;
        }

        /// <summary>
        /// 打开场景
        /// </summary>
        protected virtual void openScene()
        {
            // A null result means no scene can activate, so the current one is closed instead.
            ARScene _scene = sceneSelect.GetScene(scenes,mode,showCount);

            if (_scene == null)
                closeScene();
            else
            {
                // A different scene that is still open is closed first, so the old and new scenes
                // are not both left open here.
                if (activeScene != null && activeScene != _scene && activeScene.IsActive)
                    activeScene.Close();
                activeScene = _scene;
            }

			// Opens only an inactive scene, so repeated calls for the same scene do not reopen it.
			if (activeScene != null && !activeScene.IsActive)
                activeScene.Open();
        }


		public void OnApplicationPause(bool pause)
		{
			// Runs on both pause and resume, since pause is not checked; either way the scene
			// closes while the target is enabled.
			if (null != imageTarget && imageTarget.enabled)
			{
				closeScene();

			}
		}

        /// <summary>
        /// 关闭场景
        /// </summary>
        protected virtual void closeScene()
        {
            // While ImageLock has disabled the target, nothing closes and the locked scene stays
            // shown; Update re-enables the target before calling this on unlock.
            if (imageTarget.enabled)
            {
                if (activeScene != null)
                {
                    activeScene.Close();
                    activeScene = null;
                }

                //如果是AssetBundle模式下，需要销毁掉该加载的内容
                if (isAssetBundleMode)
                {
                    // Hands the loaded objects to the pool under the target's name, so the next
                    // detection reuses them instead of downloading again.
                    GameObjectPool.Instance.Set(imageTarget.TrackableName, scenes.Select(o => o.gameObject).ToList());

                    scenes.Clear();
                }
            }
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <returns></returns>
        protected IEnumerator loadScenes()
        {
            // Set first so that OnTrackableStateChanged starts no second load until the end of
            // this coroutine.
            isLoading = true;
            if (isAssetBundleMode)//AssetBundle模式下
            {
                List<GameObject> _list = null;


                // Loads only when the list is empty, which is the first detection or after
                // closeScene has pooled the previous objects.
                if (scenes.Count == 0)
                {
                    _list = GameObjectPool.Instance.Get(imageTarget.TrackableName) ?? new List<GameObject>();

                    //池子中没有数据
                    if (_list == null || _list.Count == 0)
                    {
                        // Downloads the bundle named after the target and instantiates every
                        // prefab in it under the prefab's own name; the coroutine resumes once
                        // Down has finished.
                        yield return StartCoroutine(CybeVan.Core.AssetBundleDownNew.Down(imageTarget.TrackableName, (node) =>
                        {
                            foreach (string item in node.Prefabs)
                            {
                                GameObject prefab = node.Bundle.LoadAsset<GameObject>(item);
                                if (prefab != null)
                                {
                                    GameObject go = Instantiate(prefab);
                                    go.name = prefab.name;
                                    _list.Add(go);
                                }
                            }

                        }));
                    }

                    if (_list != null && _list.Count >= 0)
                    {
                        // Tracking may have been lost during the download, so the status is read
                        // again before anything is shown.
                        TrackableBehaviour.Status _status = imageTarget.CurrentStatus;

                        if (_status == TrackableBehaviour.Status.DETECTED || _status == TrackableBehaviour.Status.TRACKED || _status == TrackableBehaviour.Status.EXTENDED_TRACKED)
                        {
                            // Each object is activated and placed at the target's origin with unit
                            // scale; only objects that carry an ARScene join the list.
                            foreach (var item in _list)
                            {
                                item.SetActive(true);
                                item.transform.SetParent(transform);
                                item.transform.localPosition = Vector3.zero;
                                item.transform.localScale = Vector3.one;

                                ARScene scene = item.GetComponent<ARScene>();

                                if (scene != null)
                                {
                                    scenes.Add(scene);
                                    scene.Init(this);
                                }

                                CybeVanLogger.Log("ZZZZZZZZZZZZZZZZZZ   show Object");
                            }

                            // Sorts by NeedTrackImageNumber descending, so Normal mode tries the
                            // scene that needs the most images first; for example, values 1, 3, 2
                            // become 3, 2, 1.
                            scenes.Sort(new ScenesSort());
                        }
                        else
                        {
                            CybeVanLogger.Log("ZZZZZZZZZZZZZZZZZZ   hide Object"+ imageTarget.TrackableName);
                            // The target was lost while loading, so the new objects go straight to
                            // the pool for the next detection.
                            GameObjectPool.Instance.Set(imageTarget.TrackableName, _list);
                        }
                    }

                }
            }

            // The decision uses the status at this moment, not the one that started the load.
            TrackableBehaviour.Status newStatus = imageTarget.CurrentStatus;

            if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                openScene();

                if (isAutoLock)
                {
                    // Sets the shared lock; Update then disables this handler's image target and
                    // keeps the scene shown.
                    TrackResultCache.ImageLock = true;
                }
            }
            else
            {
                closeScene();
            }

            // Cleared last so that a detection after this point starts a fresh load.
            loadCoroutine = null;
            isLoading = false;
        }

        class ScenesSort : IComparer<ARScene>
        {
            public int Compare(ARScene x, ARScene y)
            {
                // y minus x gives descending order by NeedTrackImageNumber.
                return y.NeedTrackImageNumber - x.NeedTrackImageNumber;
            }
        }

        ARScene IARSceneSelect.GetScene(List<ARScene> scenes, ARSceneSelectMode selectMode, int showCount)
        {
            if (scenes == null || scenes.Count == 0)
                return null;

            // Filters into a new list, so the caller's list is left unchanged.
            scenes = scenes.Where(o => o.IsCanActive()).ToList();//筛选

            if (scenes.Count == 0)
                return null;

            switch (selectMode)
            {
                case ARSceneSelectMode.Normal:
                    return scenes[0];
                case ARSceneSelectMode.Random:
                    // The integer overload of Random.Range excludes the upper bound, so any index
                    // from 0 to Count-1 can come up.
                    return scenes[Random.Range(0, scenes.Count)];
                case ARSceneSelectMode.Sequence:
                    // showCount is incremented before loading, so with 3 eligible scenes the first
                    // detection (showCount 1) picks index 1 and the fourth picks 4 % 3 = 1 again.
                    return scenes[showCount % scenes.Count];
            }

            // Reached only for a mode value the switch does not handle.
            return null;
        }

		protected virtual void Update()
		{
			// Polled every frame: locking disables this target once and sends message 1036, and
			// unlocking re-enables it, closes the scene and sends 1037.
			if (TrackResultCache.ImageLock)
			{
				if (imageTarget && imageTarget.enabled)
				{
					imageTarget.enabled = false;
					Assets.Script.CybeVan.Adapter.SystemMessageHandle.SendMessage("{'what':1036,'data':''}");
				}
			}
			else
			{
				if (imageTarget && !imageTarget.enabled)
				{
					imageTarget.enabled = true;
					// Must come after re-enabling, because closeScene does nothing while the
					// target is disabled.
					closeScene();
					Assets.Script.CybeVan.Adapter.SystemMessageHandle.SendMessage("{'what':1037,'data':''}");
                }
			}
		}
        #endregion
    }
}
