/*
 * Drives how an AR model appears, using an appearance mode, a duration, optional audio and
 * effects, and a base cube handed to the show routine. Init stores the host behaviour, model and
 * audio sources and initialises the audio and effects. Show is a coroutine that starts them, runs
 * the mode's show routine to completion or just waits the duration, then stops everything. Stop
 * ends the audio, effects and active show early. Init must come before Show, since Show starts its
 * routine on the stored behaviour.
 */
using CybeVan;
using CybeVan.Attribute;
using CybeVan.GeneralControl;
using CybeVan.Model.ShowMode;
using System;
using System.Collections;
using UnityEngine;
namespace CybeVan.Control
{
    /// <summary>
    /// 模型出现控制
    /// </summary>
    [Serializable]
    public class ShowModelControl
    {


        /// <summary>
        /// Used at each Show call to fetch the show strategy through ShowFactory.Get; the default
        /// is ShowMode.Node.
        /// </summary>
        [SerializeField]
        [Label("出现方式")]
        private ShowFactory.ShowMode showModel = ShowFactory.ShowMode.Node;
        /// <summary>
        /// 模型出现的使用时间
        /// </summary>
        [SerializeField]
        [Label("出现使用时间")]
        private float useTime = 0;
        /// <summary>
        /// 模型出现时播放音频
        /// </summary>
        [SerializeField]
        [Label("出现时播放音频")]
        private ModelMusicGroundControl music = null;
        /// <summary>
        /// 模型出现时的播放特效
        /// </summary>
        [SerializeField]
        [Collection("出现时特效", typeof(EffectGeneralControl))]
        [ObjectDefineDraw(null)]
        private EffectCollectoin effect = null;
        /// <summary>
        /// 当前模型出现的方式
        /// </summary>
        public ShowFactory.ShowMode Mode
        {
            // Read-only view of the configured appearance mode.
            get
            {
                return showModel;
            }
        }
        /// <summary>
        /// 底部模型中心用于显示和射线判断的模型
        /// </summary>
        [SerializeField]
        [Label("底部出现方块盒")]
        private GameObject depthCube = null;
        /// <summary>
        /// 当前模型显示的控制器
        /// </summary>
        private MonoBehaviour mono;
        /// <summary>
        /// 当前模型
        /// </summary>
        private Model.ARModel model;
        /// <summary>
        /// 当前模型的音频
        /// </summary>
        private AudioSource modelAudioSource;
        /// <summary>
        /// 当前播放特效的音频
        /// </summary>
        private AudioSource effectAudioSource;
        /// <summary>
        /// 当前显示模式
        /// </summary>
        private Model.ShowMode.Show show = null;
        /// <summary>
        /// 初始化出现模型
        /// </summary>
        /// <param name="mono"></param>
        /// <param name="model"></param>
        public void Init(MonoBehaviour mono, Model.ARModel model, AudioSource modelAudioSource, AudioSource effectAudioSource)
        {
            this.mono = mono;
            this.model = model;
            this.modelAudioSource = modelAudioSource;
            this.effectAudioSource = effectAudioSource;
            // No animation, animation state or background audio source exists here, so nested
            // controls receive null for those three.
            if (music != null)
                music.Init(mono, model, null, null, null, modelAudioSource, effectAudioSource);
            if (effect != null)
                effect.WhileRun((o) => o.Init(mono, model, null, null, null, modelAudioSource, effectAudioSource));
        }
        /// <summary>
        /// 模型开始出现
        /// </summary>
        /// <returns></returns>
        public IEnumerator Show()
        {
            // Audio and effects start before the show routine so they run across the whole
            // appearance.
            if (music != null)
                music.Play(true);
            if (effect != null)
                effect.WhileRun(o => o.Play(true));
            // A strategy is fetched anew each time. A null result falls back to waiting useTime;
            // for example, 1.5 gives a 1.5 second pause in which nothing moves.
            show = ShowFactory.Get(showModel);
            if (show != null)
                yield return mono.StartCoroutine(show.ShowModel(mono, model, depthCube, useTime));
            else
                yield return new WaitForSeconds(useTime);
            if (music != null)
                music.Quit();
            if (effect != null)
                effect.WhileRun(o => o.Quit());
            // The finished show is quit here but stays in the field; only Stop clears it.
            if (show != null)
                show.Quit();
        }
        /// <summary>
        /// 强制停止出现
        /// </summary>
        public void Stop()
        {
            if (music != null)
                music.Quit();
            if (effect != null)
                effect.WhileRun(o => o.Quit());
            if (show != null)
            {
                show.Quit();
                // Clearing the field means a later Stop skips the show step.
                show = null;
            }
        }
    }
}
