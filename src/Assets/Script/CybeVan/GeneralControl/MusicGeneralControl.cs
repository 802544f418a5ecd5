/*
 * Plays a chosen audio clip on an AudioSource supplied by each subclass, with optional delay,
 * volume, looping and a timed stop, and coordinates with other instances through GlobalSubject
 * messages. Init points the active clip set at the Chinese clips; Play then asks getClip for a
 * clip and starts playAnsyc on the host MonoBehaviour. playAnsyc may broadcast NotifyStopMusic,
 * and instances that subscribed with onGetStopMusic then stop their sound and their pending
 * coroutine. Quit unsubscribes, stops the coroutine and silences the source. The three subclasses
 * differ only in which source they use and whether Play forces a restart.
 */
using UnityEngine;
using System.Collections;
using CybeVan.Attribute;
using CybeVan.Attribute.General;
using CybeVan.Core.Tool;

namespace CybeVan.GeneralControl
{
	[System.Serializable()]
    public class MusicGeneralControl : BaseControl
    {
        /** 音乐文件选择模式 */
        public enum ClipSelectMode
        {
            Normal,                                              // 默认
            Random,                                              // 随机播放
            Sequence                                             // 顺序播放
        }

        [System.Serializable()]
        public class ClipCollection : ArrayTemplate<AudioClip>
        {
            /// <summary>
            /// Appends, so the same clip may appear more than once; a duplicate raises its share
            /// under Random and repeats it under Sequence.
            /// </summary>
            public void AddClip(AudioClip clip)
            {
                this.collection.Add(clip);
            }

            /// <summary>
            /// Clears first, so afterwards the collection holds exactly this one clip.
            /// </summary>
            public void SetClip(AudioClip clip)
            {
                this.collection.Clear();
                this.collection.Add(clip);
            }
        }

        /** 通用消息 关闭所有音乐 */
        public static readonly int NotifyStopMusic = GlobalSubject.MaxMessageFlagId += 1;

        /** 是否关闭其他背景播放 */
        [SerializeField()]
        [Label("是否关闭其他音乐")]
        protected bool isCloseOtherMusic = false;

        /** 是否允许被关闭, 以免切换时 切换页被关闭 */
        [SerializeField()]
        [Label("是否允许被其他音乐关闭")]
        protected bool isAllowCloseMusic = false;

		/** 动画播放默认音量 */
		[SerializeField()]
		[FloatSlider("音量", 0.0f, 1.0f)]
		protected float volume = 1.0f;

        [SerializeField()]
        [Label("音乐循环模式")]
        protected bool isLoop = false;

		/** 动画播放延时 */
		[SerializeField()]
		[Label("播放延迟")]
		protected float playDeplay = -1.0f;

        /** 播放时间 */
        [SerializeField()]
        [Label("播放时间")]
        protected float playTime = -1.0f;

        [SerializeField()]
        [Label("音乐选择模式")]
        protected ClipSelectMode mode = ClipSelectMode.Normal;

        /** 中文 */
        [SerializeField()]
        [CybeVan.Attribute.Collection("中文音频", typeof(AudioClip), true, true, true, true)]
        protected ClipCollection zhClips = new ClipCollection();

        /** 英文 */
        [SerializeField()]
        [CybeVan.Attribute.Collection("英文音频", typeof(AudioClip), true, true, true, true)]
        protected ClipCollection enClips = new ClipCollection();

        /** 当前音乐集合 */
        private ClipCollection defaultClips = null;
        /// <summary>
        /// Holds the running playAnsyc so that a new Play, a stop broadcast or Quit can cancel it.
        /// </summary>
        private Coroutine playCoroutine = null;

        /// <summary>
        /// Returns null here, so no audio plays unless a subclass supplies a source; the delay and
        /// broadcast steps in playAnsyc still run.
        /// </summary>
        protected virtual AudioSource getDefautAudio()
        {
            return null;
        }

        protected virtual AudioClip getClip()
        {
            // An empty set, or one that is still null because Init has not run, yields no clip, so
            // Play starts no coroutine.
            if (defaultClips == null || defaultClips.Count == 0)
            {
                return null;
            }

            switch (mode)
            {
                case ClipSelectMode.Normal:
                    return defaultClips[0];
                case ClipSelectMode.Random:
                    // Random.Range with int bounds excludes the upper bound, so the index runs
                    // from 0 to Count-1.
                    return defaultClips[Random.Range(0, defaultClips.Count)];
                case ClipSelectMode.Sequence:
                    // Wraps playCount onto the list: with 3 clips and playCount 4 this picks index
                    // 1.
                    return defaultClips[playCount % defaultClips.Count];
            }

            return null;
        }

        /// <summary>
        /// true targets zhClips and false targets enClips. An index inside the list replaces only
        /// that slot. Any other index, including the default -1, clears the list and leaves just
        /// this clip; for example, index 5 on a 2-clip list leaves a 1-clip list.
        /// </summary>
        public void SetMusicClip(AudioClip clip, int index = -1, bool language = true)
        {
            var current = language? zhClips : enClips;
            if (index >= 0 && index < current.Count)
            {
                current[index] = clip;
            }
            else
            {
                current.SetClip(clip);
            }
        }

		public override void Init(MonoBehaviour mono, Model.ARModel target,
			Animation animation, AnimationState state, 
			AudioSource backAudioSource, AudioSource modelAudioSource, AudioSource effectAudioSource)
        {
			base.Init(mono, target, animation, state, 
				backAudioSource, modelAudioSource, effectAudioSource);
            // getClip reads only this set, and the field stays null until Init runs.
            defaultClips = this.zhClips;
        }

		public override void Play (bool isForce)
		{
            AudioSource audio = getDefautAudio();
            // Without force, a source that is already playing is left alone, and neither playAnsyc
            // nor base.Play runs.
            if (audio != null && audio.isPlaying && !isForce)
            {
                return;
            }

			AudioClip clip = getClip();
			// When no clip is chosen no coroutine starts, but base.Play still runs.
			if (clip != null)
				playCoroutine = mono.StartCoroutine(playAnsyc(clip));
			
			base.Play (isForce);
		}

		/// <summary>
		/// Unity runs a coroutine body up to its first yield inside StartCoroutine, before Play
		/// stores the new handle. At this point playCoroutine therefore still refers to the
		/// previous run, and that run is stopped.
		/// </summary>
		private IEnumerator playAnsyc(AudioClip clip)
		{
			if (playCoroutine != null)
			{
				mono.StopCoroutine(playCoroutine);
			}

			if (isAllowCloseMusic)
			{
				// Subscribes to stop broadcasts only when this instance agrees to be silenced by
				// other music.
				GlobalSubject.AddRev<MusicGeneralControl>(null, onGetStopMusic, false);
			}

			// The broadcast happens before the delay, so other music stops even while this clip is
			// still waiting.
			if (isCloseOtherMusic)
			{
				// 发送停止其他背景音乐消息
				GlobalSubject.Notify<MusicGeneralControl>(this, NotifyStopMusic);
			}

			// Zero or the default -1 means the clip starts at once.
			if (playDeplay > 0)
			{
				yield return new WaitForSeconds(playDeplay);
			}

            AudioSource au = getDefautAudio();
            if (au != null)
            {
                // Loop, volume and clip are applied on every play, so changed field values take
                // effect on the next Play.
                au.loop = isLoop;
                au.volume = volume;
                au.clip = clip;
                au.Play();
            }

            // Only a positive playTime stops the source. The wait begins after the delay and after
            // au.Play, so a 0.5 delay and a 3 playTime silence the sound about 3.5 s after Play.
            if (playTime > 0)
            {
                yield return new WaitForSeconds(playTime);
                if (au != null)
                    au.Stop();
            }

            playCoroutine = null;
		}

        /// <summary>
        /// 接受关闭消息
        /// </summary>
        private void onGetStopMusic(object o, int i, object[] arg3)
        {
            // 拒绝关闭自己
            if (o == this)
            {
                return;
            }

            // Stops only its own source, and only when that source has a clip and is playing.
            // Cancelling playCoroutine also keeps a clip that is still in its delay from ever
            // starting.
            AudioSource s = getDefautAudio();
            if (s != null)
            {
                if (s.clip != null && s.isPlaying)
                {
                    s.Stop();
                }
            }

            if (playCoroutine != null)
                mono.StopCoroutine(playCoroutine);
        }

		public override void ReSet ()
		{
			base.ReSet ();
		}

		public override void Quit ()
		{
			base.Quit ();
            // Unsubscribes so that a quit instance no longer reacts to NotifyStopMusic.
            GlobalSubject.Remove<MusicGeneralControl>(onGetStopMusic);
            if (playCoroutine != null)
            {
                mono.StopCoroutine(playCoroutine);
                playCoroutine = null;
            }
            AudioSource s = getDefautAudio();
            if (s != null)
            {
                if (s.isPlaying)
                {
                    s.Stop();
                }
            }
        }
    }

    [System.Serializable()]
    public class BackMusicGroundControl : MusicGeneralControl
    {
        /// <summary>
        /// Uses the background source. Play never forces, so a background track that is already
        /// playing keeps running across repeated Play calls.
        /// </summary>
        protected override AudioSource getDefautAudio()
        {
            return backAudioSource;
        }

        public override void Play(bool isForce)
        {
            base.Play(false);
        }
    }

    [System.Serializable()]
    public class ModelMusicGroundControl : MusicGeneralControl
    {
        /// <summary>
        /// Uses the model source. Play always forces, so every call restarts with a freshly chosen
        /// clip.
        /// </summary>
        protected override AudioSource getDefautAudio()
        {
            return modelAudioSource;
        }

        public override void Play(bool isForce)
        {
            base.Play(true);
        }
    }

    [System.Serializable()]
    public class EffectMusicGroundControl : MusicGeneralControl
    {

        /// <summary>
        /// Uses the effect source. Play always forces, so every call restarts even while the source
        /// is playing.
        /// </summary>
        protected override AudioSource getDefautAudio()
        {
            return effectAudioSource;
        }

        public override void Play(bool isForce)
        {
            base.Play(true);
        }
    }
}
