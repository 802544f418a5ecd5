/*
 * Configures what a model does when triggered. It either swaps to another AR scene, or plays an
 * animation clip, an audio group and effects, and arms a second effect set to fire when the target
 * model reports a collision. Init passes one shared context to the base control and to every
 * nested control, so it must run before Play. Quit stops the nested audio and both effect sets.
 */
using CybeVan.Attribute;
using CybeVan.Core.Tool;
using CybeVan.GeneralControl;
using CybeVan.Model;
using CybeVan.Scene;
using System;
using UnityEngine;

namespace Assets.Script.CybeVan.GeneralControl
{
    [Serializable]
    public class SelfModelControl : BaseControl
    {
        /// <summary>
        /// 切换到动画
        /// </summary>
        [SerializeField]
        [Label("切换到动画")]
        private AnimationClip playClip;
        /// <summary>
        /// 切换到场景
        /// </summary>
        [SerializeField]
        [Label("切换到场景")]
        private ARScene swpapScene;
        /// <summary>
        /// 播放音频
        /// </summary>
        [SerializeField]
        [ObjectDefineDraw("播放音频")]
        private ModelMusicGroundControl playAudioClip = null;
        /// <summary>
        /// 播放特效
        /// </summary>
        [SerializeField]
        [Collection("播放特效", typeof(EffectGeneralControl))]
        [ObjectDefineDraw(null)]
        private EffectCollectoin playEffect = null;
        /// <summary>
        /// 碰撞时播放特效
        /// </summary>
        [SerializeField]
        [Collection("碰撞时特效", typeof(EffectGeneralControl))]
        [ObjectDefineDraw(null)]
        private EffectCollectoin colliderTriggerEffect = null;

        public override void Init(MonoBehaviour mono, global::CybeVan.Model.ARModel target, Animation animation, AnimationState state, AudioSource backAudioSource, AudioSource modelAudioSource, AudioSource effectAudioSource)
        {
            base.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            // Each nested part is optional. Null parts are skipped here and in Play and Quit, so
            // unset inspector fields are simply ignored.
            if (playAudioClip != null)
                playAudioClip.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
            if (playEffect != null)
                playEffect.WhileRun((o) => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));
            if (colliderTriggerEffect != null)
                colliderTriggerEffect.WhileRun((o) => o.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource));
        }
        public override void Play(bool isForce)
        {
            base.Play(isForce);
            // A set scene takes priority: the swap happens and none of the clip, audio or effects
            // below run.
            if (swpapScene != null)
            {
                swpapScene.Handle.SwapScene(swpapScene);
            }
            else
            {
                // The animation needs both a clip and a target model; if either is missing, only
                // the animation is skipped.
                if (playClip != null && target != null)
                    target.PlayAnim(playClip);
                if (playAudioClip != null)
                    playAudioClip.Play(true);
                if (playEffect != null)
                    playEffect.WhileRun(o => o.Play(true));
                // Collision effects are not played now. A receiver is registered for the target,
                // and it plays them each time a matching notification arrives.
                if (colliderTriggerEffect != null)
                    GlobalSubject.AddRev<ARModel>(target, (sender, flag, args) =>
                    {
                        // Filters by reference to this target and by the collider flag, so events
                        // from other models or with other flags are ignored.
                        if (sender == (object)target && flag == ARModel.NotifyModelCollider)
                        {
                            colliderTriggerEffect.WhileRun(o => o.Play(true));
                        }
                    }, false);
            }
        }
        public override void Quit()
        {
            base.Quit();
            // Quit stops the audio and both effect sets but leaves a swapped scene or a started
            // animation as they are.
            if (playAudioClip != null)
                playAudioClip.Quit();
            if (playEffect != null)
                playEffect.WhileRun(o => o.Quit());
            if (colliderTriggerEffect != null)
                colliderTriggerEffect.WhileRun(o => o.Quit());
        }
    }
}
