/*
 * Wraps one clip of a Unity Animation with what goes with it: background music, effects, voices,
 * triggered sibling models and UI, which are set up, started, stopped and clicked together. The
 * nested collection makes one control per AnimationState, finds the default, move, wait and swap
 * entries, and records in upPlayControl the control that played last. Play quits the previous
 * non-default control, subscribes to clicks on the shared ARStandInput singleton and starts a
 * coroutine that restarts the extras, plays or cross-fades the clip and may jump to another
 * animation after a delay. Init must run first, and Collection, which is not serialised, must be
 * assigned before Play, since Play reads it directly.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.CybeVan.GeneralControl;
using Assets.Script.CybeVan.GeneralControl;
using CybeVan.Attribute;
using CybeVan.Core.Input;
using CybeVan.Core.Tool;
using CybeVan.GeneralControl;
using UnityEngine;

namespace CybeVan.Model
{
    [Serializable]
    public class AnimPlayControl : BaseControl
    {

        /// <summary>
        /// 动画播放控制集合
        /// </summary>
        [Serializable]
        public class AnimPlayControlCollection : ArrayTemplate<AnimPlayControl>
        {

            /// <summary>
            /// Builds or refreshes the collection for the Animation on the same GameObject as
            /// dirtyObject. With no old collection it returns a new one. When the old count differs
            /// from the clip count it rebuilds the old one in place and returns it. Otherwise, or
            /// when there is no Animation or dirtyObject is null, it returns null. Only counts are
            /// compared: an old collection of 3 with an Animation of 4 clips is rebuilt, while 4
            /// against 4 is left alone even if the clip names changed.
            /// </summary>
            public static object CreateNewCollection(object obj, UnityEngine.Object dirtyObject)
            {
                var component = (MonoBehaviour)dirtyObject;
                if (component != null)
                {
                    var oldCollection = (AnimPlayControlCollection) obj;
                    var anim = component.GetComponent<Animation>();

                    if (anim != null)
                    {
                        if (oldCollection == null || !(oldCollection.Count == anim.GetClipCount()))
                        {
                            if (oldCollection == null)
                                return new AnimPlayControlCollection(anim);
                            // Rebuilding replaces every entry with a fresh control, so settings
                            // made on the old entries are not carried over.
                            oldCollection.CreateAnim(anim);
                            return oldCollection;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// 当前播放动画控制器
            /// </summary>
            public AnimPlayControl upPlayControl { get; set; }

            /// <summary>
            /// Swap candidates cached on the first GetNextCanUseControl call; later flag changes
            /// are not seen until CreateAnim clears the cache.
            /// </summary>
            private System.Collections.Generic.List<AnimPlayControl> canUseControls = null;

            /// <summary>
            /// Lazy caches for WaitAnim and MoveAnim; while no entry matches they stay null and the
            /// search is repeated on each access.
            /// </summary>
            private AnimPlayControl waitAnim = null;
            private AnimPlayControl moveAnim = null;

            /// <summary>
            /// Adds one control per AnimationState in the Animation's enumeration order. Each holds
            /// only the state name; every other setting keeps its field default, such as a 15
            /// second jump delay.
            /// </summary>
            public AnimPlayControlCollection(Animation anim)
            {
                foreach (AnimationState state in anim)
                {
                    collection.Add(new AnimPlayControl(state));
                }
            }

            public AnimPlayControlCollection()
            {
       
            }

            /// <summary>
            /// Clears the cached lookups together with the entries, so no cache keeps pointing at
            /// discarded controls.
            /// </summary>
            public void CreateAnim(Animation anim)
            {
                collection.Clear();
                canUseControls = null;
                waitAnim = null;
                moveAnim = null;
                foreach (AnimationState state in anim)
                {
                     collection.Add(new AnimPlayControl(state));
                }
            }

            /// <summary>
            /// 移动时动画
            /// </summary>
            public AnimPlayControl MoveAnim
            {
                get
                {
                    if (moveAnim == null)
                        moveAnim = collection.FirstOrDefault(o => o.isMoveAnimation);
                    return moveAnim;
                }
            }

            /// <summary>
            /// 等待时动画
            /// </summary>
            public AnimPlayControl WaitAnim
            {
                get
                {
                    if (waitAnim == null)
                        waitAnim = collection.FirstOrDefault(o => o.isWatiAnimation);
                    return waitAnim;
                }
            }

            /// <summary>
            /// 停止动画播放
            /// </summary>
            public void Stop(string name)
            {
                // Stops the first entry whose clip name matches; an unknown name does nothing.
                var con = collection.FirstOrDefault(o => o.clip == name);
                if (con != null)
                    con.Stop();
            }

            /// <summary>
            /// 根据名称获得动画播放控制器
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public AnimPlayControl this[string name]
            {
                get
                {
                    // Returns the first entry with that clip name, or null when none matches.
                    return collection.FirstOrDefault(o => o.clip == name);
                }
            }
            /// <summary>
            /// 获取下一个可以用的交换动画
            /// </summary>
            /// <returns></returns>
            public AnimPlayControl GetNextCanUseControl(ref int click)
            {
                // Round-robin over the non-default swap controls, with click as a cursor the
                // caller keeps. With 3 candidates and click = 2 it returns the third and click
                // wraps to 0. When click is 3 or more it returns null and leaves click unchanged.
                if (canUseControls == null)
                    canUseControls = collection.Where(o => !o.IsDefaultAnimation && o.IsSwapAnimation).ToList();

                if (canUseControls.Count <= click)
                    return null;
                var anim = canUseControls[click++];
                click = click >= canUseControls.Count ? 0 : click;
                return anim;
            }

            /// <summary>
            /// 播放第N个动画
            /// </summary>
            /// <param name="index"></param>
            public void Play(int index)
            {
                // An out-of-range index is ignored.
                if (index >= 0 && index < collection.Count)
                {
                    // Default animations are played as forced and the others as not forced; see
                    // the checks in the control's Play.
                    collection[index].Play(collection[index].IsDefaultAnimation);
                }
            }

            /// <summary>
            /// 播放指定名称的动画
            /// </summary>
            /// <param name="name"></param>
            public void Play(string name)
            {
                for (var i = 0; i < collection.Count; i++)
                {
                    if (collection[i].clip == name)
                    {
                        collection[i].Play(collection[i].IsDefaultAnimation);
                        break;
                    }
                }
            }

            /// <summary>
            /// 播放默认动画
            /// </summary>
            public void Play()
            {
                // Plays only the first entry marked as default, not forced; nothing happens if
                // none is marked.
                for (var i = 0; i < collection.Count; i++)
                {
                    if (collection[i].IsDefaultAnimation)
                    {
                        collection[i].Play(false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 模型动画名称
        /// </summary>
        [NonSerialized]
        public AnimPlayControlCollection Collection;

        /// <summary>
        /// Name of the AnimationState this control drives; it keys every lookup, animation[clip]
        /// and ToString.
        /// </summary>
        [SerializeField, HideInInspector]
        private string clip;

        [SerializeField, CybeVan.Attribute.Label("是否是可以切换的动画")]
        private bool isSwapAnimation;

        [SerializeField, CybeVan.Attribute.Label("是否是默认动画")]
        private bool isDefaultAnimation;

        [SerializeField, CybeVan.Attribute.Label("点击时重置动画")]
        private bool isClickRestAnim;

        /// <summary>
        /// Copied to the state's wrapMode each time the clip is played.
        /// </summary>
        [SerializeField, CybeVan.Attribute.Label("动画播放模式")]
        private WrapMode loopMode;

        [SerializeField, CybeVan.Attribute.Label("是否是移动时动画")]
        private bool isMoveAnimation;

        [SerializeField, CybeVan.Attribute.Label("是否是等待时动画")]
        private bool isWatiAnimation;

        /// <summary>
        /// Seconds waited before each delayed jump in playAnsyc. It is used both for JumpAnimation
        /// and for deplayJumAnimation.
        /// </summary>
        [SerializeField, CybeVan.Attribute.Label("延迟跳转事件(如果需要跳转时)")]
        private float deplayJumpTime = 15f;

        /// <summary>
        /// When set, it is requested from the target after the delay on every play, whether or not
        /// IsDeplayJump is set.
        /// </summary>
        [SerializeField, CybeVan.Attribute.Label("延迟跳转的动画")]
        private AnimationClip deplayJumAnimation;

        [SerializeField, Attribute.ObjectDefineDraw("动画背景音乐")]
        private ModelMusicGroundControl animMusic;

        [SerializeField, Attribute.Collection("动画特效", typeof(EffectGeneralControl), true, true, true, true), Attribute.ObjectDefineDraw("特效")]
        private EffectCollectoin animEffect;

        [SerializeField, Attribute.Collection("关键帧特效", typeof(EffectGeneralControl), true, true, true, true), Attribute.ObjectDefineDraw("特效")]
        private EffectCollectoin keyEffect;

        [SerializeField, Attribute.ObjectDefineDraw("动画播放时激活语音")]
        private VoiceGeneralControl playEnableVoice;

        [SerializeField, Attribute.ObjectDefineDraw("动画被点击时触发的语音")]
        private VoiceGeneralControl clickEnableVoice;

        /// <summary>
        /// Chooses between playing one random enabled click model and playing every enabled one.
        /// </summary>
        [SerializeField, Attribute.Label("动画点击时随机触发一个兄弟模型")]
        private bool isClickRandomTirrgerOneModel;

        [SerializeField, Attribute.Collection("点击时触发兄弟模型", typeof (ModelGeneralControl), true, true, true, true), Attribute.ObjectDefineDraw(null)]
        private ModelGeneralControl.ModelGeneralCollection clickControlModel;

        [SerializeField, Attribute.ObjectDefineDraw("点击时触发自己行为")]
        private SelfModelControl clickSelfModel;

        /// <summary>
        /// Same choice as the click flag, applied to the models triggered when the clip plays.
        /// </summary>
        [SerializeField, Attribute.Label("动画播放时随机触发一个兄弟模型")]
        private bool isPlayRandomTirrgerOneModel;

        [SerializeField, Attribute.Collection("动画播放时触发兄弟模型", typeof(ModelGeneralControl), true, true, true, true), Attribute.ObjectDefineDraw("动画播放时触发兄弟模型")]
        private ModelGeneralControl.ModelGeneralCollection enableControlModel;

        [SerializeField, Attribute.ObjectDefineDraw("动画播放时触发Ui")]
        private UiTriggerControl playEnableUi;

        [SerializeField, Attribute.ObjectDefineDraw("动画点击时触发Ui")]
        private UiTriggerControl clickEnableUi;

        /// <summary>
        /// 构造
        /// </summary>
        public AnimPlayControl(AnimationState state)
        {
            clip = state.name;
        }

        public string AnimName
        {
            get { return clip; }
        }

        public AnimPlayControl()
        {
        }


        /// <summary>
        /// Passes the shared context to the base and to each attached part that is not null. The
        /// state argument is replaced by this control's own state, so the parts get the state for
        /// clip rather than the caller's, or null without an Animation. The two UI triggers receive
        /// only mono.
        /// </summary>
        public override void Init(
            MonoBehaviour mono,
            ARModel target,
            Animation animation,
            AnimationState state,
            AudioSource backAudioSource,
            AudioSource modelAudioSource,
            AudioSource effectAudioSource)
        {
            base.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            state = animation != null ? animation[clip] : null;
            if (animMusic != null)
            {
                animMusic.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            }
            if (animEffect != null)
                animEffect.WhileRun(o => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));

            if (keyEffect != null)
                keyEffect.WhileRun(o => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));

            if (playEnableVoice != null)
            {
                playEnableVoice.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            }
            if (clickEnableVoice != null)
            {
                clickEnableVoice.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            }
            if (clickControlModel != null)
                clickControlModel.WhileRun(o => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));

            if (clickSelfModel != null)
                clickSelfModel.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);

            if (enableControlModel != null)
                enableControlModel.WhileRun(o => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));

            if (playEnableUi != null)
                playEnableUi.Init(mono, null, null, null, null, null, null);

            if (clickEnableUi != null)
                clickEnableUi.Init(mono, null, null, null, null, null, null);
        }

        /// <summary>
        /// 是否是默认动画
        /// </summary>
        public bool IsDefaultAnimation
        {
            get { return isDefaultAnimation; }
        }

        /// <summary>
        /// 动画是否是可交换的
        /// </summary>
        public bool IsSwapAnimation
        {
            get { return isSwapAnimation; }
        }

        /// <summary>
        /// 是否延迟跳转
        /// </summary>
        public bool IsDeplayJump { get; set; }

        /// <summary>
        /// 延迟跳转时间
        /// </summary>
        public float DeplayJumpTime
        {
            get { return deplayJumpTime; }
            set { deplayJumpTime = value; }
        }

        /// <summary>
        /// 跳转页动画名称
        /// </summary>
        public string JumpAnimation { get; set; }
  
        public override void Play(bool isForce)
        {
            
            // A call that is not forced does nothing while the clip is already playing.
            if (!isForce && animation != null && animation.IsPlaying(AnimName))
                return;
            // Quits the previously played control unless it is the default one. When this control
            // was the last non-default one, a forced replay quits it first, so its extras and clip
            // stop before they start again.
            if (Collection.upPlayControl != null && !Collection.upPlayControl.IsDefaultAnimation)
            {
                Collection.upPlayControl.Quit();
            }
            // Removing before adding keeps one subscription per control, however often Play is
            // called.
            Singletion<ARStandInput>.Instance.OnClickObject -= onClickGameObject;
            Singletion<ARStandInput>.Instance.OnClickObject += onClickGameObject;
         
            if (animation != null)
            {
                // A playing default clip is never restarted, even when forced; the steps above
                // have still run.
                if(animation.IsPlaying(clip) && isDefaultAnimation)
                    return;
                // Stops the coroutine from an earlier play, so a pending delayed jump from it
                // cannot fire after this replay.
                if (runCoroutine != null)
                {
                    mono.StopCoroutine(runCoroutine);
                    runCoroutine = null;
                }
                runCoroutine = mono.StartCoroutine(playAnsyc());
                // Unity runs the new coroutine up to its first yield inside StartCoroutine, so the
                // clip has already started and upPlayControl points here when base.Play runs.
                base.Play(isForce);
            }
        }

        /// <summary>
        /// First quits the music and every effect, then plays the enabled ones, so they restart
        /// from the beginning instead of carrying on from an earlier play.
        /// </summary>
        private IEnumerator playAnsyc()
        {

            if (animation != null)
            {
                if (playEnableUi != null && playEnableUi.IsEnable) playEnableUi.Play(true);


                if(modelAudioSource != null)
                    modelAudioSource.Stop();
                if (effectAudioSource != null)
                    effectAudioSource.Stop();

                if (animMusic != null)
                    animMusic.Quit();
                if (animEffect != null)
                {
                    foreach (var effect in animEffect)
                    {
                        effect.Quit();
                    }
                }
                if (keyEffect != null)
                {
                    foreach (var effect in keyEffect)
                    {
                        effect.Quit();
                    }
                }

                if (animMusic != null && animMusic.IsEnable)
                    animMusic.Play(true);

                if (animEffect != null)
                    animEffect.WhileRun(o =>
                    {
                        if (o.IsEnable) o.Play(true);
                    });

                if (keyEffect != null)
                    keyEffect.WhileRun(o =>
                    {
                        if (o.IsEnable) o.Play(true);
                    });

                // Either one random enabled sibling model is played or every enabled one is,
                // depending on isPlayRandomTirrgerOneModel.
                if (enableControlModel != null)
                    if (isPlayRandomTirrgerOneModel)
                    {
                        var model = enableControlModel.GetRandom(o => o.IsEnable);
                        if (model != null)
                            model.Play(true);
                    }
                    else
                    {
                        enableControlModel.WhileRun(o =>
                        {
                            if (o.IsEnable)
                                o.Play(true);
                        });
                    }

                // The play voice is stopped before the clip starts and replayed after it, so it
                // always starts together with the clip.
                if (playEnableVoice != null && playEnableVoice.IsEnable)
                    playEnableVoice.Quit();

                var state = animation[clip];
                state.wrapMode = loopMode;
                // The default clip uses Animation.Play on its own layer. Other clips are moved to
                // layer 1 and cross-faded, so they blend in over the default clip on the lower
                // layer instead of cutting to it.
                if (isDefaultAnimation)
                {
                    animation.Play(clip);
                }
                else
                {
                    state.layer = 1;
                    animation.CrossFade(clip);
                }
                // Marks this control as the current one; the next Play elsewhere quits it, and its
                // own Quit only acts while this holds.
                Collection.upPlayControl = this;

                if (playEnableVoice != null && playEnableVoice.IsEnable)
                    playEnableVoice.Play(true);

                // IsDeplayJump and JumpAnimation are set from outside. When both jumps apply, the
                // second wait starts after the first jump. With the default 15 seconds the target
                // is asked for JumpAnimation at 15 seconds and for deplayJumAnimation at 30
                // seconds, provided the coroutine is not stopped in between.
                if (IsDeplayJump && DeplayJumpTime > 0)
                {
                    yield return new WaitForSeconds(DeplayJumpTime);
                    target.PlayAnim(JumpAnimation);
                }
                if (deplayJumAnimation != null)
                {
                    yield return new WaitForSeconds(DeplayJumpTime);
                    target.PlayAnim(deplayJumAnimation);
                }
            }
            // Cleared at the end so that Play no longer sees a coroutine to stop.
            runCoroutine = null;
        }

        /// <summary>
        /// Reacts only when the target does not use click swapping and the clicked object, or one
        /// of its parents, carries the target ARModel.
        /// </summary>
        private void onClickGameObject(GameObject gameObject, Vector2 position)
        {
            if (!target.IsSupportClickSwapAnimation && gameObject.FindToParentComponent<ARModel>() == target)
            {
                // A reset click replays this clip through the target, and the click voice, models
                // and UI are not triggered.
                if (isClickRestAnim)
                {
                    target.PlayAnim(clip);
                }
                else
                {

                    if (clickEnableVoice != null && clickEnableVoice.IsEnable)
                        clickEnableVoice.Play(true);

                    // As on play, this fires either one random enabled click model or every
                    // enabled one.
                    if (clickControlModel != null)
                        if (isClickRandomTirrgerOneModel)
                        {
                            var click = clickControlModel.GetRandom(o => o.IsEnable);
                            if (click != null)
                                click.Play(true);
                        }
                        else
                        {
                            clickControlModel.WhileRun(o => { if (o.IsEnable) o.Play(true); });
                        }

                    if (clickSelfModel != null && clickSelfModel.IsEnable)
                        clickSelfModel.Play(true);

                    if (clickEnableUi != null && clickEnableUi.IsEnable) clickEnableUi.Play(true);
                }
            }
        }

        /// <summary>
        /// Tears down the same parts as Quit but without checking upPlayControl, so it works on any
        /// entry; the collection's Stop(name) uses it. Unlike Quit, it leaves runCoroutine as it
        /// is.
        /// </summary>
        public void Stop()
        {
            base.Quit();
            Singletion<ARStandInput>.Instance.OnClickObject -= onClickGameObject;

            if (playEnableUi != null && playEnableUi.IsEnable) playEnableUi.Quit();

            if (clickEnableUi != null && clickEnableUi.IsEnable) clickEnableUi.Quit();

            if (modelAudioSource != null)
                modelAudioSource.Stop();
            if (effectAudioSource != null)
                effectAudioSource.Stop();
            if (animMusic != null)
                animMusic.Quit();

            if (animEffect != null)
            {
                foreach (var effect in animEffect)
                {
                    effect.Quit();
                }
            }
            if (keyEffect != null)
            {
                foreach (var effect in keyEffect)
                {
                    effect.Quit();
                }
            }

            if (clickControlModel != null)
                clickControlModel.WhileRun(o => o.Quit());

            if (clickEnableVoice != null)
                clickEnableVoice.Quit();

            if (enableControlModel != null)
                enableControlModel.WhileRun(o =>
                {
                    if (o.IsEnable) o.Quit();
                });

            if (playEnableVoice != null)
            {
                playEnableVoice.Quit();
            }
            if (animation != null) animation.Stop(clip);
            // Cleared so the next play jumps only if the flag is set again.
            IsDeplayJump = false;
        }

        public override void Quit()
        {
            // Only the control that played last acts on Quit; for any other the call returns at
            // once. This makes the Quit in Play harmless for controls that were already replaced.
            if (this != Collection.upPlayControl)
                return;
            
            base.Quit();
            Singletion<ARStandInput>.Instance.OnClickObject -= onClickGameObject;

            if (playEnableUi != null && playEnableUi.IsEnable) playEnableUi.Quit();

            if (clickEnableUi != null && clickEnableUi.IsEnable) clickEnableUi.Quit();

            if (modelAudioSource != null)
                modelAudioSource.Stop();
            if (effectAudioSource != null)
                effectAudioSource.Stop();
            if (animMusic != null)
                animMusic.Quit();

            if (animEffect != null)
            {
                foreach (var effect in animEffect)
                {
                    effect.Quit();
                }
            }
            if (keyEffect != null)
            {
                foreach (var effect in keyEffect)
                {
                    effect.Quit();
                }
            }

            if (clickControlModel != null)
                clickControlModel.WhileRun(o => o.Quit());

            if (clickEnableVoice != null)
                clickEnableVoice.Quit();

            if (enableControlModel != null)
                enableControlModel.WhileRun(o =>
                {
                    if (o.IsEnable) o.Quit();
                });

            if (playEnableVoice != null)
            {
                playEnableVoice.Quit();
            }
            if (animation != null) animation.Stop(clip);
            IsDeplayJump = false;
            runCoroutine = null;
        }
        public override string ToString()
        {

            // Falls back to the base text when no clip name was set, such as after the
            // parameterless constructor.
            return clip != null ? clip : base.ToString();
        }
    }
}
