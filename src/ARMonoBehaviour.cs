/*
 * Gives a scene object inspector-set UnityEvents for its lifecycle, int and string state machines,
 * and shortcuts to the UI manager. A state setter stores the new value and sends a notification
 * through GlobalSubject only when the value changes. The handlers registered in Awake receive that
 * notification and invoke each configured node whose required state equals the current value.
 * Global state lives in static fields that all instances share and is sent under the
 * ARMonoBehaviour key. Object state lives in each instance and is sent under the concrete runtime
 * type with this instance. Subclasses that override Awake or OnDestroy must call the base
 * versions, or the handlers are not registered and removed in pairs.
 */
using CybeVan.Attribute;
using CybeVan.Core.Tool;
using CybeVan.Ui;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CybeVan.Core
{
    public class ARMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// UI data set that OpenUi and OpenUiInStack pass to the UI manager together with the
        /// requested name.
        /// </summary>
        [SerializeField]
        [Collection("Ui数据", typeof(UiSetData), true, true, true, true)]
        [ObjectDefineDraw]
        private UiSetData.UiSetDataCollection uiDatas = new UiSetData.UiSetDataCollection();

        [SerializeField]
        private UnityEvent startEvent;

        [SerializeField]
        private UnityEvent enableEvent;

        [SerializeField]
        private UnityEvent disableEvent;

        /// <summary>
        /// Nodes checked against the static global int state whenever a global int change
        /// notification arrives; a null collection is skipped.
        /// </summary>
        [SerializeField]
        [Collection("全局Int状态机", typeof(StateEventIntNode), true, true, true, true)]
        [ObjectDefineDraw]
        protected StateEventIntCollection globalEventIntNodes = null;

        [SerializeField]
        [Collection("全局Str状态机", typeof(StateEventStringNode), true, true, true, true)]
        [ObjectDefineDraw]
        protected StateEventStrCollection globalEventStringNodes = null;
        /// <summary>
        /// Nodes checked against this instance's own int state after SetState(int) changes it; a
        /// null collection is skipped.
        /// </summary>
        [SerializeField]
        [Collection("自身Int状态机", typeof(StateEventIntNode), true, true, true, true)]
        [ObjectDefineDraw]
        protected StateEventIntCollection objectEventIntNodes = null;

        [SerializeField]
        [Collection("自身Str状态机", typeof(StateEventStringNode), true, true, true, true)]
        [ObjectDefineDraw]
        protected StateEventStrCollection objectEventStringNodes = null;

        /// <summary>
        /// Per-instance states start at -1 and an empty string, but ReSetStateString sets null
        /// rather than the empty string.
        /// </summary>
        private int state = -1;
        private string stateString = "";

        /// <summary>
        /// Four message ids, taken in declaration order by pre-incrementing the shared counter when
        /// the type is initialized, so each of the four gets its own value from that counter.
        /// </summary>
        public static readonly int NotifyFlagGlobalIntStateChange = ++GlobalSubject.MaxMessageFlagId;

        public static readonly int NotifyFlagGlobalStringStateChange = ++GlobalSubject.MaxMessageFlagId;

        public static readonly int NotifyFlagIntStateChange = ++GlobalSubject.MaxMessageFlagId;

        public static readonly int NotifyFlagStringStateChange = ++GlobalSubject.MaxMessageFlagId;

        /// <summary>
        /// 启动执行
        /// </summary>
        protected virtual void Awake()
        {
            // The global handler is keyed by ARMonoBehaviour itself, matching the
            // Notify<ARMonoBehaviour> calls of the global setters. The object handler is keyed by
            // GetType() and this, matching the Notify calls in intValueChange and strValueChange.
            GlobalSubject.AddRev<ARMonoBehaviour>(null, onGetARMonoBehaviorMessage);
            GlobalSubject.AddRev(GetType(), this, onGetStateMachineChange);
        }

        /// <summary>
        /// 启动第一帧被调用
        /// </summary>
        protected virtual void Start()
        {
            // Unity calls OnEnable before Start on the first activation, so enableEvent fires
            // before startEvent.
            if (null != startEvent)
            {
                startEvent.Invoke();
            }
        }
	
        /// <summary>
        /// 激活执行
        /// </summary>
        protected virtual void OnEnable()
        {
            if (null != enableEvent)
            {
                enableEvent.Invoke();
            }
        }

        /// <summary>
        /// 失效执行
        /// </summary>
        protected virtual void OnDisable()
        {
            if (null != disableEvent)
            {
                disableEvent.Invoke();
            }
        }

        /// <summary>
        /// 销毁回调
        /// </summary>
        protected virtual void OnDestroy()
        {
            // Uses the same keys as the two registrations in Awake, so both handlers are removed
            // with the object.
            GlobalSubject.Remove<ARMonoBehaviour>(onGetARMonoBehaviorMessage);
            GlobalSubject.Remove(GetType(), onGetStateMachineChange);
        }

        protected Core.ScriptEngine.EngineComponent GetScEngine()
        {
            return null;
        }

        /// <summary>
        /// 设置状态 int值
        /// </summary>
        /// <param name="state"></param>
        public void SetState(int state)
        {
            intValueChange(state);
        }

        /// <summary>
        /// 设置状态 字符串值
        /// </summary>
        /// <param name="state"></param>
        public void SetState(string state)
        {
            strValueChange(state);
        }

        /// <summary>
        /// 重置状态 int值
        /// </summary>
        public void ReSetStateInt()
        {
            // Resets without notifying, so no nodes fire now. A later SetState with the earlier
            // value counts as a change and fires its nodes again. Example: with state 2, reset,
            // then SetState(2), the state notifies and runs the nodes that need 2.
            state = -1;
        }

        /// <summary>
        /// 重置状态 字符串值
        /// </summary>
        public void ReSetStateString()
        {
            // Also silent. Null differs from any non-empty value, so the next SetState(string)
            // always notifies.
            stateString = null;
        }

        /// <summary>
        /// Int状态
        /// </summary>
        public int StateValue
        {
            get { return state; }
        }

        /// <summary>
        /// 字符串状态
        /// </summary>
        public string StateStrValue
        {
            get { return stateString; }
        }

        /// <summary>
        /// 设置全局状态 int值
        /// </summary>
        /// <param name="state"></param>
        public void SetGlobalState(int state)
        {
            globalIntValueChange(state);
        }

        /// <summary>
        /// 设置全局状态 字符串值
        /// </summary>
        /// <param name="state"></param>
        public void SetGlobalState(string state)
        {
            globalStrValueChange(state);
        }

        /// <summary>
        /// 重置全局状态 int值
        /// </summary>
        public void ReSetSGlobaltateInt()
        {
            // Unlike ReSetStateInt, this goes through the change path, so it notifies when the
            // global state is not already -1 and runs global nodes that need -1.
            globalIntValueChange(-1);
        }

        /// <summary>
        /// 重置全局状态 字符串值
        /// </summary>
        public void ReSetGlobalStateString()
        {
            // Null passes the empty-string guard in globalStrValueChange, so resetting notifies
            // unless the state is already null, and nodes whose required state is null then match.
            globalStrValueChange(null);
        }

        /// <summary>
        /// 全局Int状态
        /// </summary>
        public static int GlobalState
        {
            get { return ARMonoBehaviour.globalState; }
        }

        /// <summary>
        /// 全局字符串状态
        /// </summary>
        public static string GlobalStrState
        {
            get { return ARMonoBehaviour.globalStrState; }
        }
        #region static
		/// <summary>
		/// Shared by all instances: a setter on any instance changes them, and the global handlers
		/// compare their nodes against them.
		/// </summary>
		private static int globalState = -1;

        private static string globalStrState = null;
        #endregion

        #region private
        private void globalIntValueChange(int value)
        {
            // Equal values return before notifying, so calling SetGlobalState(5) twice fires the
            // nodes for 5 only once.
            if (globalState == value) return;

            globalState = value;

            GlobalSubject.Notify<ARMonoBehaviour>(this, NotifyFlagGlobalIntStateChange, null);
        }

        private void globalStrValueChange(string value)
        {
            //null 为重置
            if (value == string.Empty) return;

            // Only the empty string is rejected before this point; null is accepted as the reset
            // value. String == compares contents, so an equal but separate string counts as no
            // change.
            if (globalStrState == value) return;

            globalStrState = value;

            GlobalSubject.Notify<ARMonoBehaviour>(this, NotifyFlagGlobalStringStateChange, null);
        }

        private void intValueChange(int value)
        {
            if (state == value) return;

            state = value;

            // Sent under the runtime type with this as sender, the pair that
            // onGetStateMachineChange was registered with.
            GlobalSubject.Notify(GetType(),this, NotifyFlagIntStateChange, null);
        }

        private void strValueChange(string value)
        {
            // Null and empty are both ignored, so object string state cannot be cleared through
            // SetState; ReSetStateString is the only way to set it to null.
            if (string.IsNullOrEmpty(value)) return;
            if (stateString == value) return;

            stateString = value;
            GlobalSubject.Notify(GetType(), this, NotifyFlagStringStateChange, null);
        }

        /// <summary>
        /// Handles both global flags. The sender and arguments are ignored and the current static
        /// values are read, so each receiving instance checks its own global nodes against the
        /// shared state.
        /// </summary>
        private void onGetARMonoBehaviorMessage(object o, int i, object[] arg3)
        {
            if (i == NotifyFlagGlobalIntStateChange)
            {
                if (null != globalEventIntNodes)
                {
                    foreach (StateEventIntNode node in globalEventIntNodes)
                    {
                        // Each node whose NeedState equals the new value fires, in collection
                        // order, and several nodes may share a value. A node with a null
                        // TriggerEvent is skipped.
                        if (node.NeedState == globalState && node.TriggerEvent != null)
                        {
                            node.TriggerEvent.Invoke();
                        }
                    }
                }
            }
            if (i == NotifyFlagGlobalStringStateChange)
            {
                if (null != globalEventStringNodes)
                {
                    foreach (StateEventStringNode node in globalEventStringNodes)
                    {
                        // String == matches by content; while the global state is null, only nodes
                        // whose NeedState is null match.
                        if (node.NeedState == globalStrState && node.TriggerEvent != null)
                        {
                            node.TriggerEvent.Invoke();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the global handler but compares against this instance's own state and
        /// stateString fields.
        /// </summary>
        private void onGetStateMachineChange(object o, int i, object[] arg3)
        {
            if (i == NotifyFlagIntStateChange)
            {
                if (null != objectEventIntNodes)
                {
                    foreach (StateEventIntNode node in objectEventIntNodes)
                    {
                        if (node.NeedState == state && node.TriggerEvent != null)
                        {
                            node.TriggerEvent.Invoke();
                        }
                    }
                }
            }
            if (i == NotifyFlagStringStateChange)
            {
                if (null != objectEventStringNodes)
                {
                    foreach (StateEventStringNode node in objectEventStringNodes)
                    {
                        if (node.NeedState == stateString && node.TriggerEvent != null)
                        {
                            node.TriggerEvent.Invoke();
                        }
                    }
                }
            }
        }
        #endregion

        #region UI 操作
        /// <summary>
        /// 打开ui
        /// </summary>
        /// <param name="name"></param>
        public void OpenUi(string name)
        {
            // With no UI manager present, the call does nothing; the same guard applies to every
            // UI method below.
            if (null != UiCollection.Ui)
                UiCollection.Ui.OpenUi(uiDatas, name); 
        }

        /// <summary>
        /// 关闭ui
        /// </summary>
        /// <param name="name"></param>
        public void CloseUi(string name)
        {
            if (null != UiCollection.Ui)
                UiCollection.Ui.CloseUi(name);
        }

        /// <summary>
        /// 打开ui 栈式
        /// </summary>
        /// <param name="name"></param>
        public void OpenUiInStack(string name)
        {
            if(null != UiCollection.Ui)
                UiCollection.Ui.OpenUiInStack(uiDatas, name);
        }

        /// <summary>
        /// 关闭ui 栈式
        /// </summary>
        public void CloseInStack()
        {
            if (null != UiCollection.Ui)
                UiCollection.Ui.CloseInStack();
        }

        /// <summary>
        /// 关闭所有ui
        /// </summary>
        public void CloseAllUi()
        {
            if (null != UiCollection.Ui)
                UiCollection.Ui.ClearUi();
        }

        /// <summary>
        /// ui数据
        /// </summary>
        public UiSetData.UiSetDataCollection UiData
        {
            get { return uiDatas; }
        }
        #endregion

        /// <summary>
        /// Serializable pair of a required int state and the event fired when the watched state
        /// equals it.
        /// </summary>
        [System.Serializable]
        public class StateEventIntNode
        {
            [UnityEngine.SerializeField, Label("需求状态")]
            private int needState;

            [UnityEngine.SerializeField]
            private UnityEvent triggerEvent;

            /// <summary>
            /// 需求状态
            /// </summary>
            public int NeedState
            {
                get{return needState;}
            }
            /// <summary>
            /// 触发事件
            /// </summary>
            public UnityEvent TriggerEvent
            {
                get { return triggerEvent; }
            }
            public override string ToString()
            {
                // Shows a generic label for -1, the value both int state fields hold when unset or
                // reset; otherwise shows the number.
                return needState == -1 ? "整型状态" : needState.ToString();
            }
        }

        [System.Serializable]
        public class StateEventStringNode
        {
            [UnityEngine.SerializeField, Label("需求状态")]
            private string needState;

            [UnityEngine.SerializeField]
            private UnityEvent triggerEvent;

            /// <summary>
            /// 需求状态
            /// </summary>
            public string NeedState
            {
                get { return needState; }
            }
            /// <summary>
            /// 触发事件
            /// </summary>
            public UnityEvent TriggerEvent
            {
                get { return triggerEvent; }
            }
            public override string ToString()
            {
                // A null required state shows a generic label instead of an empty one.
                return needState != null ? needState : "字符串型状态";
            }
        }

        [System.Serializable]
        public class StateEventStrCollection : ArrayTemplate<StateEventStringNode> { }
        [System.Serializable]
        public class StateEventIntCollection : ArrayTemplate<StateEventIntNode> { }

    }
}
