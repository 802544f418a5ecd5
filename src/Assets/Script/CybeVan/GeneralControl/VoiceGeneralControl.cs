/*
 * Listens for spoken keywords after an optional delay and branches to animations or scenes on
 * success or failure. Play starts playAnsyc, which can block ARStandInput, builds a 1033 message
 * from the pipe-separated keywords, sends it through SystemMessageHandle, subscribes
 * onGetSystemMessage and counts down to waitTimeFail. A 1034 message stops that countdown and
 * reports whether any recognised word matched; reaching the timeout reports failure instead.
 * onMatchingResult and Quit both unsubscribe and send the 1035 message at most once, guarded by
 * isVoiceClose. Input is re-enabled on the timeout, result and Quit paths.
 */
using UnityEngine;
using System.Collections;
using CybeVan.Attribute;
using CybeVan.Core.Tool;
using CybeVan.Core.Input;
using CybeVan.Scene;
using CybeVan.Model;
using Assets.Script.CybeVan.Adapter;

namespace CybeVan.GeneralControl
{
	[System.Serializable()]
    public class VoiceGeneralControl : BaseControl
    {
        /** 等待语音时间 */
        [SerializeField()]
        [Label("等待语音时间")]
        private float waitTimeFail = 15;

		/** 延迟激活 */
		[SerializeField()]
		[Label("激活延迟")]
		private float deplayPlayTime = 5.0f;

        /// <summary>
        /// When true, playAnsyc sets ARStandInput.Stop for the whole listening window, including
        /// the activation delay.
        /// </summary>
        [SerializeField()]
        [Label("中断所有输入")]
        private bool isStopAllInputEvent = true;

        /// <summary>
        /// Pipe-separated keywords such as hello|world. Each piece is sent in the 1033 message and
        /// is also compared against every recognised word.
        /// </summary>
        [SerializeField()]
        [Label("关键字 以 | 分隔开")]
        private string keyword;

        /// <summary>
        /// The success animation plays only when a post-jump clip is also set; that clip's name
        /// becomes the control's JumpAnimation.
        /// </summary>
        [SerializeField()]
        [Label("成功切换动画")]
        private AnimationClip successPlayClip;

        [SerializeField()]
        [Label("成功过场后跳入")]
        private AnimationClip successPlayOverJumpClip;

        [SerializeField()]
        [Label("失败过场后跳入")]
        private AnimationClip failPlayOverJumpClip;

        /// <summary>
        /// The failure animation is used only when failJumpScene is unset.
        /// </summary>
        [SerializeField()]
        [Label("失败切换动画")]
        private AnimationClip failPlayClip;

        /// <summary>
        /// The success scene swap is used only when successPlayClip is unset, because the animation
        /// branch is tried first.
        /// </summary>
        [SerializeField()]
        [Label("成功切换场景")]
        private ARScene successJumpScene;

        [SerializeField()]
        [Label("失败切换场景")]
        private ARScene failJumpScene;

        /** 是否开启语音,避免特殊情况调用2次关闭语音发送1026消息 **/
        private bool isVoiceClose = true;

        /// <summary>
        /// Handle of the running countdown. A 1034 result or Quit stops it, so the timeout failure
        /// never fires.
        /// </summary>
        protected Coroutine playCoroutine = null;


        /// <summary>
        /// 取消激活 脚本类型
        /// </summary>
        public override void Quit()
        {
            base.Quit();
            if (mono != null && playCoroutine != null)
                mono.StopCoroutine(playCoroutine);
            SystemMessageHandle.OnRevMessage -= onGetSystemMessage;
            // Sends the close message only if listening was opened and has not been closed yet.
            if (!isVoiceClose)
            {
                SystemMessageHandle.SendMessage("{'what':1035,'data':''}");
                isVoiceClose = true;
            }

            // 启动 输入
            Singletion<ARStandInput>.Instance.Stop = false;
        }


        public override void ReSet()
        {
            base.ReSet();
        }

        public override void Play(bool isForce)
        {
            // The coroutine runs up to its first yield right here, so any input blocking already
            // takes effect before base.Play.
            playCoroutine = mono.StartCoroutine(playAnsyc());
            base.Play(isForce);
        }

        protected IEnumerator playAnsyc()
        {
			// 屏蔽输入 防止快速说话导致出现无法退出的 BUG
			if (isStopAllInputEvent)
				Singletion<ARStandInput>.Instance.Stop = true;
            // 等待 过场动画完成
			if (deplayPlayTime > 0)
			{
				yield return new WaitForSeconds(deplayPlayTime);
			}

			
            float time = 0;

            // Each keyword is wrapped in single quotes and the pieces are joined with commas. For
            // example, hello|world gives 'hello','world', which ends up as
            // {'what':1033,'data':{'userwords':{'userword':[{'name':'CybeVan','words':['hello','world']}]}}}.
            string[] keywords = keyword.Split('|');
            string message = keyword;
            if (keywords != null && keywords.Length > 0)
            {
                for (int i = 0; i < keywords.Length; i++)
                {
                    keywords[i] = "'" + keywords[i] + "'";
                }
                message = string.Join(",", keywords);
            }

            message = "{'userword':[{'name':'CybeVan','words':[" + message + "]}]}";
            message = "{'what':1033,'data':{'userwords':" + message + "}}";

            SystemMessageHandle.SendMessage(message);
            // Marked open right after sending, so every later exit path sends the close message.
            isVoiceClose = false;
            SystemMessageHandle.OnRevMessage += onGetSystemMessage;
            // Adds frame time until waitTimeFail seconds (15 by default) have passed. The failure
            // below is avoided only if onGetSystemMessage or Quit stops this coroutine first.
            while (time < waitTimeFail)
            {
                time += Time.deltaTime;
                yield return 1;
            }

            // 启动 输入
            Singletion<ARStandInput>.Instance.Stop = false;

            SystemMessageHandle.OnRevMessage -= onGetSystemMessage;
            if (!isVoiceClose)
            {
                SystemMessageHandle.SendMessage("{'what':1035,'data':''}");
                isVoiceClose = true;
            }

            // 失败
            onMatchingResult(false);

            playCoroutine = null;
        }

        private void onGetSystemMessage(int i, string s, object args)
        {
            // Messages with other ids are ignored, and the countdown keeps running.
            if (i == 1034)
            {
                // 启动 输入
                Singletion<ARStandInput>.Instance.Stop = false;

                // 已有结果, 不再等待超时
                if (playCoroutine != null)
                {
                    mono.StopCoroutine(playCoroutine);
                    playCoroutine = null;
                }

                bool match = false;
                // args must be an IList of recognised words. Anything else counts as no match, but
                // it still ends the wait, and the result is reported as a failure.
                IList words = args as IList;
                if (words != null)
                {
                    for (int j = 0; j < words.Count; j++)
                    {
                        string word = words[j].ToString();
                        string[] keywords = keyword.Split('|');

                        foreach (string one in keywords)
                        {
                            // Uses exact, case-sensitive string equality. A single matching word
                            // makes the whole result a success.
                            if (one == word)
                            {
                                match = true;
                                break;
                            }
                        }
                    }
                }
                onMatchingResult(match);
            }
        }

        private void onMatchingResult(bool success)
        {
            // Runs for both outcomes, so the listener is always removed and the close message is
            // sent at most once.
            SystemMessageHandle.OnRevMessage -= onGetSystemMessage;
            if (!isVoiceClose)
            {
                SystemMessageHandle.SendMessage("{'what':1035,'data':''}");
                isVoiceClose = true;
            }
			
            if (success)
            {
                if (successPlayClip != null)
                {
                    // The control is looked up on the target by the clip's name. If no such
                    // control exists, or no jump clip is set, nothing plays.
                    AnimPlayControl control = target[successPlayClip.name];
                    if (control != null && successPlayOverJumpClip != null)
                    {
                        control.IsDeplayJump = true;
                        control.JumpAnimation = successPlayOverJumpClip.name;
                        control.Play(true);
                    }
                }
                else if (successJumpScene != null)
                {
                    successJumpScene.Handle.SwapScene(successJumpScene);	
                }
            }
            else
            {
                // A failure scene takes priority over the failure animation, and the target's
                // current scene is closed after the swap.
                if (failJumpScene != null)
                {
                    failJumpScene.Handle.SwapScene(failJumpScene);
                    target.Scene.Close();
                }
                else if (failPlayClip != null)
                {
                    AnimPlayControl control = target[failPlayClip.name];
                    if (control != null)
                    {
                        control.IsDeplayJump = true;
                        // Without a post-jump clip, the control jumps back to the current state's
                        // animation name after the failure clip.
                        if (failPlayOverJumpClip != null)
                            control.JumpAnimation = failPlayOverJumpClip.name;
                        else
                            control.JumpAnimation = state.name;
                        control.Play(true);
                    }
                }
            }
        }
    }
}
