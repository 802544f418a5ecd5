/*
 * Applies a set of actions to a sibling ARModel when played: after an optional delay it plays a
 * clip on it, closes, opens or toggles it, and starts its looping move or moves it toward the
 * target model given to Init. The actions run as a coroutine on the host MonoBehaviour, and
 * nothing happens when no sibling is set.
 */
using UnityEngine;
using System.Collections;
using CybeVan.Core.Tool;
using CybeVan.Attribute;
using CybeVan.Model;
using System;

namespace CybeVan.GeneralControl
{
    [Serializable]
    public class ModelGeneralControl : BaseControl
    {
        [SerializeField]
        [Label("兄弟模型")]
        ARModel modelObject;

        [SerializeField]
        [Label("切换动画")]
        AnimationClip changeAnimationClip;

        [SerializeField]
        [Label("激活模型")]
        bool closeModel;

        [SerializeField]
        [Label("激活模型")]
        bool enableModel;

        [SerializeField]
        [Label("模型开关")]
        bool toggleModel;

        [SerializeField]
        [Label("模型自动循环")]
        bool moveLoop;

        [SerializeField]
        [Label("移动时忽略Y值偏差(不再高度上移动)")]
        bool moveIgnoreYPosition = false;

        [SerializeField]
        [Label("模型移向自己")]
        bool moveToSelf;

        [SerializeField]
        [Label("触发延迟")]
        float playDeplay;

        /// <summary>
        /// Named collection type that ARScene uses for its list of click-triggered model controls.
        /// </summary>
        [Serializable]
        public class ModelGeneralCollection : ArrayTemplate<ModelGeneralControl>
        {

        }

        public override void Init(MonoBehaviour mono, ARModel target, Animation animation, AnimationState state,
            AudioSource backAudioSource, AudioSource modelAudioSource, AudioSource effectAudioSource)
        {
            base.Init(mono, target, animation, state, backAudioSource, modelAudioSource, effectAudioSource);
        }

        public override void Play(bool isForce)
        {
            // A restart stops the earlier run, so a pending delayed run is dropped and the delay
            // starts over.
            if (runCoroutine != null)
            {
                mono.StopCoroutine(runCoroutine);
            }

            runCoroutine = mono.StartCoroutine(playAnsyc());

            base.Play(isForce);
        }

        public override void Quit()
        {
            base.Quit();
        }

        IEnumerator playAnsyc()
        {
            if (modelObject != null)
            {
                if (playDeplay > 0f)
                    yield return new WaitForSeconds(playDeplay);


                if (modelObject != null)
                    if (changeAnimationClip)
                    {
                        modelObject.PlayAnim(changeAnimationClip);
                    }

                // The flags run in this order, so later steps act on the result of earlier ones:
                // with both close and enable set, Open is the last of the two calls, and toggle
                // flips whatever state remains.
                if (closeModel)
                {
                    modelObject.Close();
                }

                if (enableModel)
                {
                    modelObject.Open();
                }

                if (toggleModel)
                {
                    // Toggle decides by the sibling's own active flag, not its parents'.
                    if (modelObject.gameObject.activeSelf)
                        modelObject.Close();
                    else
                        modelObject.Open();
                }


                if (moveLoop)
                {
                    modelObject.MoveToLoop();
                }

                if (moveToSelf)
                {
                    // ARScene initialises its click controls with a null target.
                    modelObject.MoveToTarget(target, moveIgnoreYPosition);
                }
            }
        }

        public override string ToString()
        {
            return modelObject == null ? "未命名模型" : modelObject.name;
        }
    }
}
