/*
 * Drives a scene model's lifecycle: Awake stores the local pose, adds three audio sources and
 * initialises the show, music, effect, joystick and animation controls. Enabling runs playAnsyc,
 * which waits for the show, starts the controls and an animation, then subscribes the click and
 * drag handlers. Movement goes through MovePaths and shares one coroutine slot. OnDisable
 * unsubscribes, stops every control and source and restores the stored pose.
 */
using UnityEngine;
using System;
using System.Collections;
using CybeVan.Core;
using CybeVan.Core.Tool;
using System.Collections.Generic;
using CybeVan.GeneralControl;
using Object = UnityEngine.Object;
using CybeVan.Core.Input;
using CybeVan.Track;
using CybeVan.Scene;
using CybeVan.Extension;
using CybeVan.Attribute;
using CybeVan.Control;
using Assets.CybeVan.GeneralControl;

namespace CybeVan.Model
{
	/// <summary>
	/// 默认模型
	/// </summary>
	[AddComponentMenu("CybeVan/Extension/默认模型")]
	public class ARModel:ARMonoBehaviour
	{
		/// <summary>
		/// 展示模式
		/// </summary>
		[SerializeField]
		[ObjectDefineDraw("出现模式")]
        ShowModelControl showModelControl;
		/// <summary>
		/// 背景音乐
		/// </summary>
		[SerializeField]
		[ObjectDefineDraw("背景音乐")]
		private BackMusicGroundControl backMusic;
		/// <summary>
		/// 特效
		/// </summary>
		[SerializeField]
		[Collection("全局特效",typeof(EffectGeneralControl))]
		[ObjectDefineDraw]
		private EffectCollectoin backEffects;

		/// <summary>
		/// 开始动画
		/// </summary>
		[SerializeField]
		[Label("开始动画")]
		AnimationClip startClip;


		/// <summary>
		/// 是否支持原版动画切换
		/// </summary>
		[SerializeField]
        [Label("是否支持原版动画切换")]
		bool isSupportClickSwapAnimation;
		/// <summary>
		/// 是否可拖拽
		/// </summary>
		[SerializeField]
        [Label("是否支持拖拽")]
		bool isSupportDrag;

		/// <summary>
		/// 移动需要时间
		/// </summary>
		[SerializeField]
	    [Label("移动需要时间")]
        float moveUseTime=3;

		/// <summary>
		/// 摇杆控制
		/// </summary>
		[SerializeField]
		[ObjectDefineDraw("使用摇杆控制")]
		JoyMoveControl JoyMoveControl;

		/// <summary>
		/// 支持点击空白哪里
		/// </summary>
		[SerializeField]
		[Label("是否支持点击空白移动")]
		bool isClickSpaceMove;


		/// <summary>
		/// 动画列表
		/// </summary>
		[SerializeField]
		[Collection("动画列表",typeof(AnimPlayControl),false,false,false,false,true,"CreateNewCollection",typeof(AnimPlayControl.AnimPlayControlCollection))]
		[ObjectDefineDraw]
		private AnimPlayControl.AnimPlayControlCollection animations;

		/// <summary>
		/// Added in Awake, passed to the controls' Init calls and stopped in OnDisable.
		/// </summary>
		private AudioSource modelAudioSource;
		private AudioSource modelEffectAudioSource;
		private AudioSource animAudioSource;
		private Animation anim;
		/// <summary>
		/// Local pose captured in Awake and written back in OnDisable, so each disable returns the
		/// model to it.
		/// </summary>
		private Vector3 position;
		private Vector3 scale;
		private Quaternion rotation;

		private Coroutine startEnableCoroutine = null;

		/// <summary>
		/// Cursor for click-to-swap, advanced by reference in GetNextCanUseControl and reset to 0
		/// on disable.
		/// </summary>
		private int clickCount=0;

		public bool IsSupportClickSwapAnimation {
			get {
				return isSupportClickSwapAnimation;
			}
		}

		/// <summary>
		/// The null check keeps a single playAnsyc running, since SetActive may already have
		/// started one through OnEnable.
		/// </summary>
		public virtual void Open() {
			gameObject.SetActive(true);
			if(PlayCoroutine==null) PlayCoroutine=StartCoroutine(playAnsyc());
        }
        /// <summary>
        /// Deactivating runs OnDisable, which stops playback and restores the stored pose.
        /// </summary>
        public virtual void Close() {
            gameObject.SetActive(false);
        }

		public virtual void Init(ARScene scene) {
			Scene = scene;
		}
         
        /// <summary>
        /// 获取动画列表
        /// </summary>
        public AnimPlayControl.AnimPlayControlCollection AnimCollection {
            get {
                return animations;
            }
        }

        /// <summary>
        /// 场景
        /// </summary>
		public ARScene Scene {
			get;
			private set;
		}


		/// <summary>
		/// 访问碰撞消息
		/// </summary>
		public static readonly int NotifyModelCollider = GlobalSubject.MaxMessageFlagId += 1;


		/// <summary>
		/// 检索播放的动画
		/// </summary>
		/// <value>The <see cref="CybeVan.Model.AnimPlayControl"/>.</value>
		/// <param name="name">Name.</param>
		public AnimPlayControl this [string name] {
			get {
				return animations[name];
			}
		} 

		/// <summary>
		/// 停止动画
		/// </summary>
		/// <param name="name">Name.</param>
		public void StopAnim(string name) {
			animations.Stop(name);
		}

		/// <summary>
		/// 播放动画
		/// </summary>
        public void PlayAnim(AnimationClip clip) {
			animations.Play(clip.name);
        }

		/// <summary>
		/// 播放动画
		/// </summary>
		/// <param name="index">Index.</param>
		public void PlayAnim(int index) {
			animations.Play(index);
		}

		 /// <summary>
		/// 播放动画
		/// </summary>
		/// <param name="name">Name.</param>
        public void PlayAnim(string name) {
			animations.Play(name);
        }

		/// <summary>
		/// 随机播放动画
		/// </summary>
		public void PlayAnim() {
			animations.Play();
		}

		/// <summary>
		/// Each move method stops the coroutine held here before starting another, so one move runs
		/// at a time.
		/// </summary>
		private Coroutine moveCoroutine=null;

		/// <summary>
		/// 移动到指定位置
		/// </summary>
		/// <param name="position">Position.</param>
		public void MoveToPosition(Vector3 position,bool isingoreY) {

			if(moveCoroutine!=null) {
				StopCoroutine(moveCoroutine);
			}

			// The leg is capped at moveUseTime seconds, 3 by default.
			moveCoroutine = StartCoroutine (MovePaths.MoveToPosition (this, position, isingoreY, -1, moveUseTime));
		}

		/// <summary>
		/// 追踪目标
		/// </summary>
		/// <param name="target">Target.</param>
		public void MoveToTarget(ARModel target,bool isingoreY) {

			if(moveCoroutine!=null) {
				StopCoroutine(moveCoroutine);
			}

			// With MovePaths on the target, this model walks the target's waypoints and isingoreY
			// is not used; otherwise it heads straight for the target's current position, capped
			// at 4 seconds.
			MovePaths path = target.GetComponent<MovePaths> ();

			if (path != null) {

				//寻路
				moveCoroutine = path.Move (this, this);

			} else {

				//直行
				moveCoroutine = StartCoroutine (MovePaths.MoveToPosition (this, target.transform.position, isingoreY,-1,4f));
			}
		}

		/// <summary>
		/// 循环数组的移动
		/// </summary>
		public void MoveToLoop() {
			MovePaths path = GetComponent<MovePaths> ();
			if (path == null)
				return;
			if(moveCoroutine!=null) {
				StopCoroutine(moveCoroutine);
			}
			// Each finished pass starts and stores the next, so the loop repeats until a move
			// method or disable stops it; the o == this test ignores passes for other models.
			path.onMoveOverAction = o => {
				if (o == this)
					moveCoroutine = path.Move (this, this);
			};
			moveCoroutine = path.Move (this, this);
		}

		protected override void Awake ()
		{
			base.Awake ();
			anim = GetComponent<Animation> ();

			position = transform.localPosition;
			scale = transform.localScale;
			rotation = transform.localRotation;

			anim = GetComponent<Animation> ();
			// Three sources are added on every Awake, with playOnAwake off so they stay silent
			// until a control plays them.
			animAudioSource = gameObject.AddComponent<AudioSource> ();
			animAudioSource.playOnAwake = false;
			modelEffectAudioSource = gameObject.AddComponent<AudioSource> ();
			modelEffectAudioSource.playOnAwake = false;
			modelAudioSource = gameObject.AddComponent<AudioSource> ();
			modelAudioSource.playOnAwake = false;

			// A list is built from the Animation component only when none was serialized.
			if (anim != null) {
				if (animations == null) {
					animations = new AnimPlayControl.AnimPlayControlCollection (anim);
				}
			}


			// Each animation control gets this model, the Animation and the three sources, plus a
			// back-reference to its collection.
			if (animations != null) {
				animations.WhileRun ((AnimPlayControl o) => {
					o.Init (this, this, anim, null, modelAudioSource, animAudioSource, modelEffectAudioSource);
					o.Collection=animations;
				});
			}
			if (backMusic != null)
				backMusic.Init (this, this, anim, null, modelAudioSource, animAudioSource, modelEffectAudioSource);
			if (JoyMoveControl != null)
				JoyMoveControl.Init (this, this, anim, null, null, null, null);

			if (backEffects != null)
				backEffects.WhileRun (o => o.Init (this, this, anim, null, modelAudioSource, animAudioSource, modelEffectAudioSource));

			if (showModelControl != null)
				showModelControl.Init (this,this, modelAudioSource, modelEffectAudioSource);

		}

		protected override void Start ()
		{
			base.Start ();
		}
			
        /// <summary>
        /// Once a Scene is set, the first enable is skipped and Open starts playAnsyc; later
        /// enables start it here.
        /// </summary>
        private bool isPlayOnce=true;
		protected override void OnEnable ()
		{
			base.OnEnable ();

			//如果在出场模式之后,再重新激活模型则电池开启
			if (isPlayOnce &&Scene!=null) {
				isPlayOnce=false;
				return;
			}

            if(PlayCoroutine==null) PlayCoroutine=StartCoroutine (playAnsyc ());
		}



		protected virtual IEnumerator playAnsyc() {

			// Waits two frames before the show starts.
			yield return 1;
			yield return 1;

			//播放出场动画
			if (showModelControl != null && showModelControl.Mode!=ShowMode.ShowFactory.ShowMode.Node)
				yield return StartCoroutine (showModelControl.Show ());

			// The show above is awaited, so joystick, music, effects and the start clip begin only
			// after it ends; ShowMode.Node skips it.
			if (JoyMoveControl != null && JoyMoveControl.IsEnable)
				JoyMoveControl.Play (true);

			if (backMusic != null && backMusic.IsEnable) 
				backMusic.Play (false);
				
			if (backEffects != null)
				backEffects.WhileRun (o => { if (o.IsEnable)
						o.Play (false);
				});

			// Without an Animation component nothing plays; otherwise startClip wins over a random
			// pick.
			if (anim != null) {
				if (startClip != null) {
					PlayAnim (startClip);
				} else {
					PlayAnim ();
				}
			}

            // Clearing PlayCoroutine lets Open or OnEnable start another run; removing each
            // handler before adding it keeps repeated runs from subscribing it twice.
            PlayCoroutine = null;
			ARStandInput.Instance.OnClick -= onClickSpace;
			ARStandInput.Instance.OnClickObject -= onClickSelf;
			ARStandInput.Instance.OnDragObject -= onDragGameObject;
			ARStandInput.Instance.OnClick += onClickSpace;
			ARStandInput.Instance.OnClickObject+=onClickSelf; 
			ARStandInput.Instance.OnDragObject +=onDragGameObject;
		}
        protected Coroutine PlayCoroutine=null;
		private void onClickSpace(Vector2 position) {
			if (isClickSpaceMove) {

				// The first Camera among the children, inactive ones included, or null, maps the
				// click to a world point, and the model moves there with Y locked.
				Camera[] cames = null;

				if (gameObject != null)
					cames = gameObject.GetComponentsInChildren<Camera> (true);

				Camera ca =(cames!=null && cames.Length>0)?cames [0]:null;

				//移动到点击的位置
				MoveToPosition(CybeVanTool.GetWorldPos (ca,position, transform),true);
			}
		}

		/// <summary>
		/// 拖动GameObject
		/// </summary>
		/// <param name="gameObject">Game object.</param>
		/// <param name="dstPosition">Dst position.</param>
		protected virtual void onDragGameObject(GameObject gameObject,Vector2 srcPosition,Vector2 dstPosition) {
			if (isSupportDrag) {

				// The dragged object resolves to its nearest ARModel ancestor, so dragging a child
				// part moves this model and other models are ignored.
				ARModel model = CybeVanTool.FindToParentComponent<ARModel>(gameObject);

				if( model !=this) return;

				Vector3 src=model.transform.position;

				Vector3 dst=CybeVanTool.GetWorldPos(dstPosition,model.transform);
				Vector3 src2 = CybeVanTool.GetWorldPos(srcPosition, model.transform);

				// Both screen points are mapped to world and their difference is added to the
				// position: if src maps to (0,0,0) and dst to (1,0,0), the model shifts 1 along x.
				Vector3 v=dst-src2;

				src +=v;
				model.transform.position = src;
			}
		}
		/// <summary>
		/// 当点击GameObject
		/// </summary>
		/// <param name="gameObject">Game object.</param>
		/// <param name="position">Position.</param>
		protected virtual void onClickSelf(GameObject gameObject,Vector2 position) {

			ARModel model = CybeVanTool.FindToParentComponent<ARModel>(gameObject);
			if (model == this) {
				if (IsSupportClickSwapAnimation) {

					// clickCount persists between clicks, so repeated clicks step through the
					// usable controls.
					AnimPlayControl control = animations.GetNextCanUseControl(ref clickCount);
					if (control != null)
						control.Play (true);
				}
			}
		}

		/// <summary>
		/// 检测碰撞
		/// </summary>
		/// <param name="other"></param>
		public void OnTriggerEnter(Collider other) {
			// Broadcasts the collision flag for this model; the listener MovePaths.MoveToPosition
			// registered for it ends the current leg where the model stands.
			GlobalSubject.Notify (this,NotifyModelCollider);
		}

		protected override void OnDisable ()
		{
            // Handlers are removed first so a disabled model gets no more clicks or drags.
            ARStandInput.Instance.OnClickObject -= onClickSelf;
            ARStandInput.Instance.OnDragObject -= onDragGameObject;
            ARStandInput.Instance.OnClick -= onClickSpace;

			base.OnDisable ();
            clickCount=0;
			if (PlayCoroutine != null) {
				StopCoroutine(PlayCoroutine);
				PlayCoroutine = null;
			}

			if (showModelControl != null)
				showModelControl.Stop ();

			if (animAudioSource != null)
				animAudioSource.Stop ();
			if (modelAudioSource != null)
				modelAudioSource.Stop ();
			if (modelEffectAudioSource != null)
				modelEffectAudioSource.Stop ();

			if (backMusic != null)
				backMusic.Quit ();

			if (backEffects != null)
				backEffects.WhileRun (o => o.Quit ());

			if (animations != null)
				animations.WhileRun (o => o.Quit ());

			if (JoyMoveControl != null&&JoyMoveControl.IsEnable)
				JoyMoveControl.Quit ();

			//停止动画
			if (anim != null)
				anim.Stop ();
			transform.localPosition = position;
			transform.localRotation = rotation;
			transform.localScale = scale;

			if (Camera.main != null) {

				// Any GyroController on the main camera is switched off whenever this model is
				// disabled.
				GyroController gyroscope=Camera.main.GetComponent<GyroController>();
				if (gyroscope != null)
					gyroscope.enabled = false;
			}
		}
	}
}
