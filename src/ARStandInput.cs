/*
 * Forwards input from one registered stand device adapter to C# events that any code can subscribe
 * to through the shared instance. RegAdapter replaces the adapter's callbacks with lambdas that
 * raise the matching event unless Stop is set, so subscribers never touch the adapter itself. The
 * open and close methods pass through to the adapter and do nothing before one is registered.
 */
using CybeVan.Core.Tool;
using UnityEngine;

namespace CybeVan.Core.Input
{
    /// <summary>
    /// AR支架的输入中心：把设备适配器的输入转为事件
    /// </summary>
    public class ARStandInput : Singletion<ARStandInput>
    {
        public delegate void ClickEvent(Vector2 position);
        public delegate void ClickObjectEvent(GameObject gameObject, Vector2 position);
        public delegate void DoubleClickEvent(Vector2 position);
        public delegate void DoubleClickObjectEvent(GameObject gameObject, Vector2 position);
        public delegate void DragObjectEvent(GameObject gameObject, Vector2 srcPosition, Vector2 dstPosition);
        public delegate void SwipeEvent(Vector3 start, Vector3 end);
        public delegate void PinchEvent(float distance);
        public delegate void JoyMoveEvent(Vector2 delta);
        public delegate void JoyButtonDownEvent(string button);
        public delegate void JoyButtonClickEvent(string button);
        public delegate void JoyButtonUpEvent(string button);
        public delegate void GyroscopeEvent(Quaternion attitude);

        public event ClickEvent OnClick;
        public event ClickObjectEvent OnClickObject;
        public event DragObjectEvent OnDragObject;
        public event SwipeEvent OnSwipe;
        public event PinchEvent OnPinch;
        public event JoyMoveEvent OnJoyMove;
        public event JoyButtonClickEvent OnJoyButtonClick;
        public event GyroscopeEvent OnGyroscopeChanged;

        /// <summary>
        /// A later RegAdapter call replaces this reference but leaves the earlier adapter's
        /// callbacks in place, so both adapters still feed the events.
        /// </summary>
        private IARStandAdapter adapter;

        /// <summary>
        /// 为true时不派发任何输入
        /// </summary>
        public bool Stop { get; set; }

        /// <summary>
        /// 注册AR支架设备的适配器
        /// </summary>
        public void RegAdapter(IARStandAdapter standAdapter)
        {
            adapter = standAdapter;
            // Each lambda reads Stop at the moment the input arrives, so setting Stop takes effect
            // at once without registering again. The null check makes input with no subscribers do
            // nothing. Assigning with = overwrites any callback the adapter already held.
            adapter.OnClick = position =>
            {
                if (!Stop && OnClick != null) OnClick(position);
            };
            adapter.OnClickObject = (gameObject, position) =>
            {
                if (!Stop && OnClickObject != null) OnClickObject(gameObject, position);
            };
            adapter.OnDragObject = (gameObject, src, dst) =>
            {
                if (!Stop && OnDragObject != null) OnDragObject(gameObject, src, dst);
            };
            adapter.OnSwipe = (start, end) =>
            {
                if (!Stop && OnSwipe != null) OnSwipe(start, end);
            };
            adapter.OnPinch = distance =>
            {
                if (!Stop && OnPinch != null) OnPinch(distance);
            };
            adapter.OnJoyMove = delta =>
            {
                if (!Stop && OnJoyMove != null) OnJoyMove(delta);
            };
            adapter.OnJoyButtonClick = button =>
            {
                if (!Stop && OnJoyButtonClick != null) OnJoyButtonClick(button);
            };
            adapter.OnGyroscopeChanged = attitude =>
            {
                if (!Stop && OnGyroscopeChanged != null) OnGyroscopeChanged(attitude);
            };
        }

        public void OpenTouch()
        {
            // Before RegAdapter has run, these calls are ignored.
            if (adapter != null) adapter.OpenTouch();
        }

        public void CloseTouch()
        {
            if (adapter != null) adapter.CloseTouch();
        }

        public void OpenJoy()
        {
            if (adapter != null) adapter.OpenJoystick();
        }

        public void CloseJoy()
        {
            if (adapter != null) adapter.CloseJoystick();
        }
    }
}
