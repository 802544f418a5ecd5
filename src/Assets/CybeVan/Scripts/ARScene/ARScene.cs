/*
 * A scene root that, on Open, restores its starting transform, resets and plays its background
 * music and global effects, opens its ARModels and fires the open hook and event; Close closes the
 * active models, quits the controls, runs the close hook and hides the object. While enabled it
 * subscribes to the shared ARStandInput gestures to rotate, drag, pinch-scale and react to taps,
 * and Update carries rotation or scaling on with a decaying step after a gesture ends. Awake
 * captures the transform, adds two AudioSources, initialises the controls and collects the models.
 * ARHandle calls Init to reset and hide it, and isCanActiveScene decides from state values and
 * tracked images whether it may activate.
 */
using UnityEngine;
using UnityEngine.Events;
using CybeVan.Core.Input;
using CybeVan.Track;
using CybeVan.Model;
using CybeVan.Core.Tool;
using System.Collections.Generic;
using CybeVan.Core;
using CybeVan.Attribute;

namespace CybeVan.Scene
{
    [AddComponentMenu("CybeVan/场景/默认场景")]
    public class ARScene : ARMonoBehaviour
    {
        /// <summary>
        /// Starting local transform captured in Awake and reapplied by Open, so every opening
        /// undoes earlier drags, swipes and pinches.
        /// </summary>
        private Vector3 position, scale;
        private Quaternion rotation;

        private AudioSource backAudioSource;
        private AudioSource effectAudioSource;

        [SerializeField]
        [Label("是否需要旋转")]
        bool isNeedRotation = true;

        [SerializeField]
        [Label("是否需要上下旋转")]
        bool isNeedUpDownRotation = false;

        [SerializeField]
        [Label("是否需要拖拽")]
        bool isNeedDrag = true;


        [SerializeField]
        [Label("是否需要缩放")]
        bool isNeedScale = true;

        [SerializeField]
        [Label("最大缩放数值")]
        float scaleMax = 5f;

        [SerializeField]
        [Label("最小缩放数值")]
        float scaleMin = 0.3f;

        [SerializeField]
        [Label("阻尼时间")]
        float smoothTime = 3f;

        [SerializeField]
        [Label("阻尼系数")]
        float smoothRatio = 1f;

        [SerializeField]
        [Label("向上最大值")]
        float upRotateMax = 45f;

        [SerializeField]
        [Label("向下最大值")]
        float downRotateMax = -25f;

        [SerializeField]
        [Label("是否触发点击空白事件")]
        private bool isHaveClickEvent = false;

        [SerializeField]
        [Label("点击空白处锁定场景")]
        private bool isClickLockScene = false;

        [SerializeField]
        [Label("场景激活时锁定场景")]
        private bool isEnableLockScene = false;

        /// <summary>
        /// Image names that must all be tracked for the scene to activate; a null list skips this
        /// check.
        /// </summary>
        [SerializeField]
        private List<string> needTrackImages = null;    //目标图

        [SerializeField]
        [Label("是否从热更脚本中读取激活条件")]
        private bool isNeedUseScEngineGetCondition = false;

        [SerializeField]
        [Label("是否需要状态机条件")]
        bool isNeedState = false;

        /// <summary>
        /// The -1 and null defaults only matter when the matching current state is set; see
        /// isCanActiveScene.
        /// </summary>
        [SerializeField]
        [Label("全局状态机整形值")]
        private int needGlobalStateNumber = -1;

        [SerializeField]
        [Label("全局状态机字符值")]
        private string needGlobalStateString = null;

        [SerializeField]
        [Label("自身状态机值整形值")]
        private int needStateNumber = -1;

        [SerializeField]
        [Label("自身状态机字符串值")]
        private string needStateString = null;

        [SerializeField]
        private UnityEvent openSceneEvent;     // 场景加载的回调   

        [SerializeField]
        private UnityEvent closeSceneEvent;     // 场景关闭的回调

        /// <summary>
        /// Pitch accumulated from vertical swipes in degrees, kept between downRotateMax and
        /// upRotateMax and reset to zero by Open.
        /// </summary>
        private float updownSave = 0f;

        [SerializeField]
        [ObjectDefineDraw("背景音乐")]
        private GeneralControl.BackMusicGroundControl globalMusicControl;


        [SerializeField]
        [Collection("全局特效", typeof(GeneralControl.EffectGeneralControl), true, true, true)]
        [ObjectDefineDraw]
        GeneralControl.EffectCollectoin globalEffectControl;

        [SerializeField]
        [Collection("点击空白触发模型", typeof(GeneralControl.ModelGeneralControl), true, true, true)]
        [ObjectDefineDraw]
        GeneralControl.ModelGeneralControl.ModelGeneralCollection clickSpaceControlModel;

        [SerializeField]
        [Label("点击空白处切换场景")]
        ARScene clickSpaceSwapScene;

        [SerializeField]
        UnityEvent onClickEvent;

        private ARHandle handle;

        public ARHandle Handle
        {
            get { return handle; }
        }

        /// <summary>
        /// Unsubscribes the tap handler while the scene stays enabled; OnDisable removing it again
        /// has no effect on a C# event.
        /// </summary>
        public void DisableClick()
        {
            ARStandInput.Instance.OnClick -= onClick;
        }

        public void DisableDrag()
        {
            ARStandInput.Instance.OnDragObject -= onDrag;
        }

        /// <summary>
        /// Valid indices return a collected model, -1 returns the ARModel on this object itself, or
        /// null if it has none, and any other index returns null.
        /// </summary>
        public ARModel this[int index]
        {
            get
            {
                return index >= 0 && index < models.Count ? models[index] : index == -1 ? gameObject.GetComponent<ARModel>() : null;
            }
        }

        /// <summary>
        /// If the object was active, deactivating it after ReSet triggers OnDisable, which drops
        /// the input subscriptions until Open enables the scene again.
        /// </summary>
        public void Init(ARHandle handle)
        {
            this.handle = handle;
            ReSet();
            gameObject.SetActive(false);
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public bool IsActive
        {
            get
            {
                return gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Activating first triggers OnEnable, which subscribes the gesture handlers, before the
        /// saved transform is restored.
        /// </summary>
        public void Open()
        {
            gameObject.SetActive(true);

            transform.localPosition = position;
            transform.localScale = scale;
            transform.localRotation = rotation;
            updownSave = 0f;


            // Controls are reset before the models open and only played afterwards, so play counts
            // start from zero on every opening.
            if (globalMusicControl != null)
                globalMusicControl.ReSet();

            if (globalEffectControl != null)
                globalEffectControl.WhileRun(o => o.ReSet());

            foreach (var _m in models)
            {
                _m.Open();
            }

            if (globalMusicControl != null)
                globalMusicControl.Play(false);

            if (globalEffectControl != null)
                globalEffectControl.WhileRun(o => o.Play(false));

            //更加剧本初始化UI
            openScene();


            // The lock is set only for scenes that received a handle through Init.
            if (isEnableLockScene && handle != null)
            {
                TrackResultCache.ImageLock = true;
            }

            if (openSceneEvent != null)
                openSceneEvent.Invoke();

        }


        /// <summary>
        /// Only active models are closed; the closeScene hook runs while the object is still
        /// active, and the close event fires after deactivation.
        /// </summary>
        public void Close()
        {
            foreach (var _m in models)
            {
                if (_m.gameObject.activeSelf)
                    _m.Close();
            }

            if (globalMusicControl != null)
                globalMusicControl.Quit();

            if (globalEffectControl != null)
                globalEffectControl.WhileRun(o => o.Quit());

            closeScene();

            gameObject.SetActive(false);

            if (closeSceneEvent != null)
                closeSceneEvent.Invoke();
        }

        public bool IsCanActive()
        {
            return isCanActiveScene();
        }

        public void ReSet()
        {
            reSet();
        }

        /// <summary>
        /// Counts the listed images plus one: a null list gives 1, and a list of two names gives 3.
        /// </summary>
        public int NeedTrackImageNumber
        {
            get
            {
                return needTrackImages == null ? 1 : needTrackImages.Count + 1;
            }
        }


        /// <summary>
        /// Fills the model list used by Open, Close and the indexer, and wires each control to its
        /// audio source: music gets the background source, and effects and click controls get the
        /// effect source.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            position = transform.localPosition;
            scale = transform.localScale;
            rotation = transform.localRotation;

            backAudioSource = gameObject.AddComponent<AudioSource>();
            effectAudioSource = gameObject.AddComponent<AudioSource>();
            effectAudioSource.loop = false;

            if (globalMusicControl != null)
                globalMusicControl.Init(this, null, null, null, backAudioSource, null, null);


            if (globalEffectControl != null)
                globalEffectControl.WhileRun(o => o.Init(this, null, null, null, null, null, effectAudioSource));

            if (clickSpaceControlModel != null)
                clickSpaceControlModel.WhileRun(o => o.Init(this, null, null, null, null, null, effectAudioSource));



            // Only direct children are checked; ARModels deeper in the hierarchy are not
            // collected.
            for (int _i = 0; _i < transform.childCount; _i++)
            {
                Transform _t = transform.GetChild(_i);
                ARModel _m = _t.GetComponent<ARModel>();
                if (_m != null)
                    models.Add(_m);
            }

            // With no child models, the scene's own ARModel is used, and added if missing, so the
            // list is never empty after Awake.
            if (models.Count == 0)
            {
                var _m = GetComponent<ARModel>();
                _m = _m == null ? gameObject.AddComponent<ARModel>() : _m;

                models.Add(_m);
            }

            //执行初始化
            foreach (var _m in models)
            {
                _m.Init(this);
            }
        }

        /// <summary>
        /// OnDisable removes each handler under the same flag that added it here.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (isHaveClickEvent)
            {
                ARStandInput.Instance.OnClick += onClick;
            }

            if (isNeedRotation)
            {
                ARStandInput.Instance.OnSwipe += onSwipe;
            }

            if (isNeedDrag)
            {
                ARStandInput.Instance.OnDragObject += onDrag;
            }

            if (isNeedScale)
            {
                ARStandInput.Instance.OnPinch += onPinch;
            }
        }


        protected override void OnDisable()
        {
            base.OnDisable();

            if (isHaveClickEvent)
            {
                ARStandInput.Instance.OnClick -= onClick;
            }

            if (isNeedRotation)
            {
                ARStandInput.Instance.OnSwipe -= onSwipe;
            }

            if (isNeedDrag)
            {
                ARStandInput.Instance.OnDragObject -= onDrag;
            }

            if (isNeedScale)
            {
                ARStandInput.Instance.OnPinch -= onPinch;
            }
        }

        protected virtual void closeScene()
        {
            //do nothing
        }

        protected virtual void openScene()
        {
            //do nothing
        }

        /// <summary>
        /// Each state check is skipped while the current value is unset (a negative number or an
        /// empty string) and returns false on the first mismatch: GlobalState 2 with
        /// needGlobalStateNumber -1 fails, while GlobalState -1 passes. After that, every listed
        /// image must be found in TrackResultCache, and an empty list passes.
        /// </summary>
        protected virtual bool isCanActiveScene()
        {
            bool _isOpen = true;

            if (isNeedState)
            {
                //检测状态机----------------------
                _isOpen = GlobalState >= 0 ? GlobalState == needGlobalStateNumber : true;
                if (!_isOpen) return _isOpen;

                //检测状态机
                _isOpen = !string.IsNullOrEmpty(GlobalStrState) ? GlobalStrState == needGlobalStateString : true;
                if (!_isOpen) return _isOpen;

                _isOpen = StateValue >= 0 ? needStateNumber == StateValue : true;
                if (!_isOpen) return _isOpen;

                _isOpen = !string.IsNullOrEmpty(StateStrValue) ? needStateString == StateStrValue : true;
                if (!_isOpen) return _isOpen;
            }

            if (needTrackImages == null) return true;

            //是否存在激活的图
            for (int _i = 0; _i < needTrackImages.Count; _i++)
            {
                if (!SingletionUnity3d<TrackResultCache>.Instance.IsContainImageTarget(needTrackImages[_i]))
                    return false;
            }

            return true;
        }





        protected virtual void reSet()
        {
            //do nothing
        }



        //缩放
        private void onPinch(float distance)
        {
            CybeVanLogger.Log("OnPinch binding");

            if (isNeedScale)
            {
                // The pinch distance becomes a scale factor relative to screen height: on a
                // 1000-pixel-high screen a distance of 200 gives 1.2, and -100 gives 0.9.
                float _scalePercent = distance / Screen.height + 1;
                if (_scalePercent >= 1)
                {
                    float _c = transform.localScale.x;
                    transform.localScale = new Vector3(_scalePercent * transform.localScale.x,
                        _scalePercent * transform.localScale.y, _scalePercent * transform.localScale.z);

                    if (transform.localScale.x > scaleMax)
                    {
                        transform.localScale = new Vector3(scaleMax, scaleMax, scaleMax);
                        // Hitting the limit stops smoothing, so Update doesn't push the scale past
                        // it again.
                        smoothType = SmoothType.None;
                    }
                    else
                    {
                        smoothType = SmoothType.Scale;
                        _c = transform.localScale.x - _c;

                        // The growth just applied becomes the per-frame smoothing step, at least
                        // 0.025 times smoothRatio: scale 1 growing to 1.2 gives a step of 0.2.
                        smoothValue = (_c > 0.025f ? _c : 0.025f) * smoothRatio;
                        useTime = 0f;
                    }
                }

                if (_scalePercent < 1)
                {
                    float _c = transform.localScale.x;
                    transform.localScale = new Vector3(_scalePercent * transform.localScale.x,
                        _scalePercent * transform.localScale.y, _scalePercent * transform.localScale.z);

                    if (transform.localScale.x < scaleMin)
                    {
                        transform.localScale = new Vector3(scaleMin, scaleMin, scaleMin);
                        smoothType = SmoothType.None;
                        useTime = 0f;
                    }
                    else
                    {
                        _c = transform.localScale.x - _c;
                        smoothType = SmoothType.Scale;
                        // For shrinking, the step is the more negative of the change and -0.002,
                        // so the scene keeps shrinking a little after the gesture.
                        smoothValue = (_c < -0.002f ? _c : -0.002f) * smoothRatio;
                        useTime = 0f;
                    }
                }
            }
        }

        //拖拽
        private void onDrag(GameObject gameObject, Vector2 srcPosition, Vector2 dstPosition)
        {
            CybeVanLogger.Log("OnDrag binding");

            if (isNeedDrag)
            {
                // The drag applies only when the dragged object belongs to this scene; the scene
                // moves by the world-space difference between the two screen points as computed by
                // GetWorldPos.
                ARScene scene = CybeVanTool.FindToParentComponent<ARScene>(gameObject);

                if (scene != this) return;

                Vector3 p = scene.transform.position;

                Vector3 a = CybeVanTool.GetWorldPos(dstPosition, scene.transform);
                Vector3 b = CybeVanTool.GetWorldPos(srcPosition, scene.transform);

                Vector3 c = a - b;

                p += c;
                scene.transform.position = p;
            }
        }


        private enum SmoothType
        {
            None,
            Rotation,
            Scale
        }

        float useTime = 0.0f;
        SmoothType smoothType = SmoothType.None;
        //旋转
        private void onSwipe(Vector3 start, Vector3 end)
        {
            CybeVanLogger.Log("OnSwipe binding");

            if (isNeedRotation)
            {
                float disX = 0f;
                float disY = 0f;
                // Swipe lengths become screen fractions at 240 degrees per full screen: a
                // rightward swipe of half the width yaws -120 degrees around world Y.
                disX = ((end.x - start.x) / Screen.width);
                disY = ((end.y - start.y) / Screen.height);

                if (isNeedUpDownRotation)
                {
                    float _ud = disY * 240;

                    //上下浮动范围限制
                    if (_ud > 0)
                    {
                        // Pitch is clamped against the running total: with updownSave 40,
                        // upRotateMax 45 and a 10-degree step, only 5 degrees are applied and the
                        // total becomes 45.
                        if ((updownSave + _ud) >= upRotateMax)
                        {
                            _ud = upRotateMax - updownSave;
                            updownSave = upRotateMax;
                        }
                        else
                            updownSave += _ud;
                    }
                    else
                    {
                        if ((updownSave + _ud) <= downRotateMax)
                        {
                            _ud = downRotateMax - updownSave;
                            updownSave = downRotateMax;
                        }

                        else
                            updownSave += _ud;
                    }

                    // Pitch turns around the scene's own X axis and yaw around world Y, so yaw
                    // stays level however the scene is tilted.
                    transform.Rotate(new Vector3(_ud, 0, 0), Space.Self);

                    transform.Rotate(new Vector3(0, -disX * 240, 0), Space.World);
                    smoothType = SmoothType.Rotation;
                    // Only the yaw carries momentum into Update; pitch stops with the gesture.
                    smoothValue = -disX * 240 * smoothRatio;
                    useTime = 0f;
                }
                else
                {
                    transform.Rotate(new Vector3(0, -disX * 240, 0), Space.World);
                    smoothType = SmoothType.Rotation;
                    smoothValue = -disX * 240 * smoothRatio;
                    useTime = 0f;
                }


            }

        }

        private void onClick(Vector2 position)
        {
            if (isClickLockScene)
            {
                TrackResultCache.ImageLock = true;
            }

            if (onClickEvent != null)
                onClickEvent.Invoke();

            if (clickSpaceControlModel != null)
                clickSpaceControlModel.WhileRun(o =>
                {
                    if (o.IsEnable)
                        o.Play(true);
                });


            // Closing deactivates this scene before the handle switches to the target scene.
            if (clickSpaceSwapScene != null)
            {
                Close();
                handle.SwapScene(clickSpaceSwapScene);
            }
        }

        float smoothValue;

        public void Update()
        {
            // Each frame the step is lerped toward zero by useTime/smoothTime, so it decays faster
            // over time and reaches zero once useTime reaches smoothTime; with smoothTime 3, at
            // useTime 1.5 the step halves that frame.
            switch (smoothType)
            {
                case SmoothType.Rotation:
                    smoothValue = Mathf.Lerp(smoothValue, 0f, useTime / smoothTime);
                    if (useTime > smoothTime)
                        smoothType = SmoothType.None;

                    transform.Rotate(new Vector3(0, smoothValue, 0), Space.World);

                    break;

                case SmoothType.Scale:
                    smoothValue = Mathf.Lerp(smoothValue, 0f, useTime / smoothTime);

                    if (useTime > smoothTime)
                        smoothType = SmoothType.None;
                    else
                    {
                        transform.localScale += new Vector3(smoothValue, smoothValue, smoothValue);

                        // Scale smoothing stops at either limit, clamping the scale to the same
                        // range the pinch uses.
                        if (transform.localScale.x < scaleMin)
                        {
                            transform.localScale = new Vector3(scaleMin, scaleMin, scaleMin);
                            smoothType = SmoothType.None;
                        }

                        if (transform.localScale.x > scaleMax)
                        {
                            transform.localScale = new Vector3(scaleMax, scaleMax, scaleMax);
                            smoothType = SmoothType.None;
                        }
                    }
                    break;
            }

            // useTime keeps growing while idle; each gesture resets it to zero.
            useTime += Time.deltaTime;
        }

        private List<ARModel> models = new List<ARModel>();
    }
}
