/*
 * Opens one configured Ui by name when this control plays, optionally after a delay, either on the
 * Ui stack or directly, with data taken from its own uiDatas collection. Quit can clear every open
 * Ui. Each wrapper method forwards to UiCollection.Ui and does nothing while that is null.
 */
using CybeVan.Attribute;
using CybeVan.GeneralControl;
using CybeVan.Track;
using CybeVan.Ui;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.CybeVan.GeneralControl
{
    /// <summary>
    /// 触发Ui类型
    /// Ui触发
    /// </summary>
    [Serializable]
    public class UiTriggerControl : BaseControl
    {
        /// <summary>
        /// Ui数据
        /// </summary>
        [SerializeField]
        [Collection("Ui数据", typeof(UiSetData))]
        [ObjectDefineDraw(null)]
        protected UiSetData.UiSetDataCollection uiDatas = new UiSetData.UiSetDataCollection();

        [SerializeField]
        [Label("触发Ui名字")]
        private string uiName;
        /// <summary>
        /// 触发延迟
        /// </summary>
        [SerializeField]
        [Label("触发延迟")]
        private float triggerDeplay = 0;
        /// <summary>
        /// 隐藏时，关闭打开的Ui
        /// </summary>
        [SerializeField]
        [Label("关闭时，是否关闭打开Ui")]
        private bool isCloseOpenUi = true;
        /// <summary>
        /// 是否堆栈触发
        /// 堆栈触发Ui，需注意 关闭图像识别的Trigger必须为TiggerTemplate.ImageHide
        /// </summary>
        [SerializeField]
        [Label("将触发Ui放入堆栈")]
        private bool isTrigerStack = true;
        /// <summary>
        /// 打开指定的Ui
        /// </summary>
        /// <param name="name"></param>
        public void OpenUi(string name)
        {
            if (UiCollection.Ui != null)
                UiCollection.Ui.OpenUi(uiDatas, name);
        }
        /// <summary>
        /// 关闭指定的Ui
        /// </summary>
        /// <param name="name"></param>
        public void CloseUi(string name)
        {
            if (UiCollection.Ui != null)
                UiCollection.Ui.CloseUi(name);
        }
        /// <summary>
        /// 打开指定Ui
        /// </summary>
        /// <param name="name"></param>
        public void OpenUiInStack(string name)
        {
            if (UiCollection.Ui != null)
                UiCollection.Ui.OpenUiInStack(uiDatas, name);
        }
        /// <summary>
        /// 关闭上一个指定的Ui
        /// </summary>
        public void CloseInStack()
        {
            if (UiCollection.Ui != null)
                UiCollection.Ui.CloseInStack();
        }
        /// <summary>
        /// 清空Ui堆栈
        /// </summary>
        public void CloseAllUi()
        {
            if (UiCollection.Ui != null)
                UiCollection.Ui.ClearUi();
        }
        public void ChangeAnimation(ARHandle handle, string sceneName, string modelName)
        {
        }

        public UiSetData.UiSetDataCollection UiData { get { return uiDatas; } }
        public override void Play(bool isForce)
        {
            base.Play(isForce);
            // The coroutine runs on the shared mono behaviour, and its handle is kept in
            // runCoroutine.
            runCoroutine = mono.StartCoroutine(playAnsyc());
        }
        public override void Quit()
        {
            base.Quit();
            // ClearUi empties the whole Ui set, not only the Ui this control opened.
            if (isCloseOpenUi)
                CloseAllUi();
        }

        private IEnumerator playAnsyc()
        {
            // With a delay of zero or less there is no yield, so the Ui opens synchronously inside
            // the StartCoroutine call made by Play.
            if (triggerDeplay > 0)
                yield return new WaitForSeconds(triggerDeplay);
            // Stack mode lets CloseInStack close this Ui later, in last-opened order.
            if (isTrigerStack)
            {
                OpenUiInStack(uiName);
            }
            else
            {
                OpenUi(uiName);
            }
        }
    }
}
