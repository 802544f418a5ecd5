/*
 * Shared base for scene controls: Init stores the host MonoBehaviour, target model, animation,
 * animation state and three audio sources that subclasses use later; Play counts calls; Quit stops
 * the coroutine held in runCoroutine on the host; ReSet zeroes the count. Subclass overrides call
 * these base versions, and Init has to come before anything that starts or stops coroutines.
 */
using UnityEngine;
using CybeVan.Model;
using System;

namespace CybeVan.GeneralControl
{
    [Serializable]
    public class BaseControl
    {
        [SerializeField]
        [HideInInspector]
        protected bool enable;

        /// <summary>
        /// ARScene reads this flag to decide which click-triggered controls to play.
        /// </summary>
        public bool IsEnable
        {
            get { return enable; }
        }

        protected MonoBehaviour mono;

        protected ARModel target;

        protected Animation animation;

        protected int playCount = 0;

        protected AudioSource backAudioSource;

        protected AudioSource modelAudioSource;

        protected AudioSource effectAudioSource;

        protected Coroutine runCoroutine = null;

        protected AnimationState state;

        public virtual void Init(MonoBehaviour mono, ARModel target, Animation animation, AnimationState state,
            AudioSource backAudioSource, AudioSource modelAudioSource,AudioSource effectAudioSource)
        {
            this.animation = animation;
            this.mono = mono;
            this.target = target;
            this.backAudioSource = backAudioSource;
            this.modelAudioSource = modelAudioSource;
            this.effectAudioSource = effectAudioSource;
            this.state = state;
        }

        public virtual void Play(bool isForce)
        {
            playCount++;
        }

        public virtual void Quit()
        {
            // Without Init there is no host to stop a coroutine on, so Quit then does nothing.
            if (mono != null)
                if (runCoroutine != null)
                    mono.StopCoroutine(runCoroutine);
        }

        public virtual void ReSet()
        {
            playCount = 0;
        }

        /// <summary>
        ///  脚本编辑界面的开关属性
        /// </summary>
        public virtual bool IsOpenEdit { set; get; }
    }
}
