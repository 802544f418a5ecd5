/*
 * Opens UI prefabs by name as children of this object and keeps at most one instance per name. It
 * also keeps a stack of those names in which only the top UI is shown. The last UiCollection to
 * run Awake becomes the static Ui. OpenUiInStack and CloseInStack keep the stack and the
 * dictionary in step. A UI closed through CloseUi keeps its stack entry until CloseInStack pops
 * it, and the CloseUi call inside CloseInStack then does nothing for it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CybeVan.Ui
{
    /// <summary>
    /// Ui根节点：打开、关闭Ui，以及栈式打开
    /// </summary>
    public class UiCollection : MonoBehaviour
    {
        /// <summary>
        /// 当前的Ui根节点，场景中没有时为空
        /// </summary>
        public static UiCollection Ui { get; private set; }

        private readonly Dictionary<string, GameObject> openUis = new Dictionary<string, GameObject>();
        private readonly Stack<string> stack = new Stack<string>();

        void Awake()
        {
            Ui = this;
        }

        /// <summary>
        /// 打开指定名字的Ui，已打开时不重复打开
        /// </summary>
        public void OpenUi(UiSetData.UiSetDataCollection datas, string name)
        {
            if (openUis.ContainsKey(name))
                return;
            // When several entries share a name, the first one wins. With no entry or no prefab,
            // nothing opens and nothing is recorded.
            UiSetData data = datas.FirstOrDefault(o => o.Name == name);
            if (data == null || data.Prefab == null)
                return;
            GameObject ui = Instantiate(data.Prefab);
            // Passing false keeps the prefab's local position, rotation and scale under this
            // object instead of preserving its world placement.
            ui.transform.SetParent(transform, false);
            ui.SetActive(true);
            openUis.Add(name, ui);
        }

        /// <summary>
        /// 关闭指定名字的Ui
        /// </summary>
        public void CloseUi(string name)
        {
            GameObject ui;
            if (!openUis.TryGetValue(name, out ui))
                return;
            openUis.Remove(name);
            Destroy(ui);
        }

        /// <summary>
        /// 打开新的Ui放入栈顶，打开后隐藏原来栈顶的Ui；没有配置或已打开时不变
        /// </summary>
        public void OpenUiInStack(UiSetData.UiSetDataCollection datas, string name)
        {
            if (openUis.ContainsKey(name))
                return;
            OpenUi(datas, name);
            // OpenUi may have opened nothing (missing data or prefab); in that case the stack is
            // left unchanged.
            if (!openUis.ContainsKey(name))
                return;
            // The old top is hidden, not destroyed. The ContainsKey check skips a top that has
            // already been closed through CloseUi.
            if (stack.Count > 0 && openUis.ContainsKey(stack.Peek()))
                openUis[stack.Peek()].SetActive(false);
            stack.Push(name);
        }

        /// <summary>
        /// 关闭栈顶的Ui，显示它下面的Ui
        /// </summary>
        public void CloseInStack()
        {
            if (stack.Count == 0)
                return;
            // For example, with the stack A, B: B is popped and destroyed, and A is shown again.
            CloseUi(stack.Pop());
            if (stack.Count > 0 && openUis.ContainsKey(stack.Peek()))
                openUis[stack.Peek()].SetActive(true);
        }

        /// <summary>
        /// 关闭所有打开的Ui，清空栈
        /// </summary>
        public void ClearUi()
        {
            foreach (GameObject ui in openUis.Values)
                Destroy(ui);
            openUis.Clear();
            stack.Clear();
        }
    }
}
