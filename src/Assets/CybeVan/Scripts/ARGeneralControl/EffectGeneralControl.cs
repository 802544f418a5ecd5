/*
 * Spawns a copy of an effect prefab after an optional delay, can parent it to a bind transform,
 * starts the attached effect music and can vibrate the device, then destroys the copy after
 * playTime seconds when that is positive. Play and nextTrigger both run playAnsyc as a coroutine
 * on the host MonoBehaviour given to Init. When the animation state loops and isFollowAnimPlayTime
 * is set, playAnsyc schedules nextTrigger so the effect repeats once per loop. tmpGameObject holds
 * the live copy, and Quit stops both coroutines, quits the music and destroys that copy.
 */
using UnityEngine;
using System.Collections;
using CybeVan.Model;
using CybeVan.Core.Tool;
using CybeVan.Attribute;
using System;

namespace CybeVan.GeneralControl
{
    [Serializable]
    public class EffectGeneralControl : BaseControl
    {
        [SerializeField]
        [Label("特效预设")]
        GameObject effect;

        [SerializeField]
        [Label("特效延迟")]
        float deplayTime;

        [SerializeField]
        [Label("特效播放时间")]
        float playTime;

        [SerializeField]
        [Label("特效绑定对象")]
        Transform bindTransform;


        [SerializeField]
        [Label("特效绑定是否清除对象旋转")]
        bool isClearRotation;

        [SerializeField]
        [ObjectDefineDraw("特效音乐")]
        EffectMusicGroundControl effectMusic;

        [SerializeField]
        [Label("特效是否跟随动画时间")]
        bool isFollowAnimPlayTime;

        [SerializeField]
        [Label("震动")]
        bool isZd;

        /// <summary>
        /// Sets only the delay; every other setting keeps its default.
        /// </summary>
        public EffectGeneralControl(float time)
        {
            deplayTime = time;
        }

        public EffectGeneralControl()
        {
            //do nothing
        }

        public override void Init(MonoBehaviour mono, ARModel target, Animation animation, AnimationState state, AudioSource backAudioSource, AudioSource modelAudioSource, AudioSource effectAudioSource)
        {
            base.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            if (effectMusic != null)
            {
                effectMusic.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            }
        }

        public override void Play(bool isForce)
        {
            // Unless forced, a call is ignored while a spawned copy is still referenced, so
            // repeated non-forced plays don't stack effects.
            if (!isForce)
                if (tmpGameObject != null)
                    return;

            // Stopping both the running playback and any pending repeat keeps one playback chain
            // per control.
            if (runCoroutine != null)
            {
                mono.StopCoroutine(runCoroutine);
                runCoroutine = null;
            }

            if (nextCoroutine != null)
            {
                mono.StopCoroutine(nextCoroutine);
                nextCoroutine = null;
            }


            runCoroutine = mono.StartCoroutine(playAnsyc(false, Vector3.zero));

            base.Play(isForce);
        }

        /// <summary>
        /// 在退出动画中，控制音乐需要调用退场函数,中止音效
        /// </summary>
        public override void Quit()
        {
            base.Quit();

            if (runCoroutine != null)
            {
                mono.StopCoroutine(runCoroutine);
                runCoroutine = null;
            }

            if (nextCoroutine != null)
            {
                mono.StopCoroutine(nextCoroutine);
                nextCoroutine = null;
            }

            if (effectMusic != null)
                effectMusic.Quit();

            if (tmpGameObject != null)
            {
                GameObject.Destroy(tmpGameObject);
                tmpGameObject = null;
            }
        }

        /// <summary>
        /// Waits out one loop, clears its own handle, then restarts playback, which can schedule
        /// the next wait again, so the effect repeats for as long as the state loops.
        /// </summary>
        private IEnumerator nextTrigger(float time)
        {
            yield return new WaitForSeconds(time);
            nextCoroutine = null;
            runCoroutine = mono.StartCoroutine(playAnsyc(false, Vector3.zero));
        }


        protected IEnumerator playAnsyc(bool usePosition, Vector3 position)
        {
            if (effectMusic != null)
                effectMusic.Quit();


            if (tmpGameObject != null)
            {
                GameObject.Destroy(tmpGameObject);
                tmpGameObject = null;
            }


            if (animation != null && state != null)  //如果跟随动画时间执行
            {
                if (isFollowAnimPlayTime && state.wrapMode == WrapMode.Loop)
                {
                    // The repeat is scheduled before the delay wait, so the period counts from the
                    // start of this run: a 2 s looping state with a 0.5 s delay repeats every 2.5
                    // s, and a negative sum is clamped to 0.
                    nextCoroutine = mono.StartCoroutine(this.nextTrigger(state.length + deplayTime > 0f ? state.length + deplayTime : 0f));
                    CybeVanLogger.Log("play next effect..." + (state.length + deplayTime));
                }
            }

            if (deplayTime > 0)
            {
                yield return new WaitForSeconds(deplayTime);
            }

            if (effectMusic != null)
                effectMusic.Play(true);

            if (effect != null)
            {
                tmpGameObject = GameObject.Instantiate(effect);
                tmpGameObject.SetActive(true);
            }

            //绑定坐标
            if (bindTransform != null && tmpGameObject != null)
            {
                // Zeroing the local position after parenting puts the copy at the bind transform's
                // origin.
                tmpGameObject.transform.SetParent(bindTransform.transform);

                tmpGameObject.transform.localPosition = Vector3.zero;

                if (isClearRotation)
                    tmpGameObject.transform.localRotation = Quaternion.identity;
            }

            if (usePosition)
            {
                tmpGameObject.transform.position = position;
                tmpGameObject.transform.localPosition = Vector3.zero;

                if (isClearRotation)
                    tmpGameObject.transform.localScale = Vector3.zero;
            }

            if (isZd)
            {
                Handheld.Vibrate();
            }


            // With a zero or negative play time the copy stays until the next run or Quit destroys
            // it.
            if (playTime > 0)
            {
                yield return new WaitForSeconds(playTime);

                GameObject.Destroy(tmpGameObject);
            }

            // Clearing the handle marks playback finished; the spawned copy is tracked separately
            // in tmpGameObject.
            runCoroutine = null;
        }

        public override string ToString()
        {
            return effect == null ? "空特效" : effect.gameObject.name;
        }

        private GameObject tmpGameObject = null;
        private Coroutine nextCoroutine = null;
    }
}
