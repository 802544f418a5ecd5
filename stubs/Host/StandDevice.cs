// Stand-in for the AR stand device: its user raises touches, the joystick and the gyroscope through the delegates
// that ARStandInput set; touch and joystick input pass only while open. It is not the device.
using CybeVan.Core.Input;
using UnityEngine;

namespace CybeVan.Host
{
    public class StandDevice : IARStandAdapter
    {
        private bool touchOpen = true;

        public ARStandInput.ClickEvent OnClick { get; set; }
        public ARStandInput.ClickObjectEvent OnClickObject { get; set; }
        public ARStandInput.DoubleClickEvent OnDoubleClick { get; set; }
        public ARStandInput.DoubleClickObjectEvent OnDoubleClickObject { get; set; }
        public ARStandInput.DragObjectEvent OnDragObject { get; set; }
        public ARStandInput.SwipeEvent OnSwipe { get; set; }
        public ARStandInput.PinchEvent OnPinch { get; set; }
        public ARStandInput.JoyMoveEvent OnJoyMove { get; set; }
        public ARStandInput.JoyButtonDownEvent OnJoyButtonDown { get; set; }
        public ARStandInput.JoyButtonClickEvent OnJoyButtonClick { get; set; }
        public ARStandInput.JoyButtonUpEvent OnJoyButtonUp { get; set; }
        public ARStandInput.GyroscopeEvent OnGyroscopeChanged { get; set; }

        public bool JoystickState { get; private set; }

        public bool TouchState
        {
            get { return touchOpen; }
        }

        public void OpenJoystick() { JoystickState = true; }
        public void CloseJoystick() { JoystickState = false; }
        public void OpenTouch() { touchOpen = true; }
        public void CloseTouch() { touchOpen = false; }

        public void Click(Vector2 position)
        {
            if (touchOpen && OnClick != null) OnClick(position);
        }

        public void ClickObject(GameObject target, Vector2 position)
        {
            if (touchOpen && OnClickObject != null) OnClickObject(target, position);
        }

        public void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            if (touchOpen && OnDragObject != null) OnDragObject(target, from, to);
        }

        public void Swipe(Vector3 start, Vector3 end)
        {
            if (touchOpen && OnSwipe != null) OnSwipe(start, end);
        }

        public void Pinch(float distance)
        {
            if (touchOpen && OnPinch != null) OnPinch(distance);
        }

        public void JoyMove(Vector2 delta)
        {
            if (JoystickState && OnJoyMove != null) OnJoyMove(delta);
        }

        public void JoyButtonClick(string button)
        {
            if (JoystickState && OnJoyButtonClick != null) OnJoyButtonClick(button);
        }

        public void Gyroscope(Quaternion attitude)
        {
            if (OnGyroscopeChanged != null) OnGyroscopeChanged(attitude);
        }
    }
}
