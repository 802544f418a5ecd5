/*
 * Defines an input adapter whose settable delegate properties, typed by ARStandInput, carry click,
 * double-click, drag, swipe, pinch, joystick and gyroscope events, so a consumer assigns handlers
 * for the adapter to raise. Paired open and close methods switch joystick and touch input on and
 * off.
 */
namespace CybeVan.Core.Input
{
    public interface IARStandAdapter
    {
        ARStandInput.ClickEvent OnClick { get; set; }
        ARStandInput.ClickObjectEvent OnClickObject { get; set; }
        ARStandInput.DoubleClickEvent OnDoubleClick { get; set; }
        ARStandInput.DoubleClickObjectEvent OnDoubleClickObject { get; set; }
        ARStandInput.DragObjectEvent OnDragObject { get; set; }
        ARStandInput.SwipeEvent OnSwipe { get; set; }
        ARStandInput.PinchEvent OnPinch { get; set; }
        ARStandInput.JoyMoveEvent OnJoyMove { get; set; }
        ARStandInput.JoyButtonDownEvent OnJoyButtonDown { get; set; }
        ARStandInput.JoyButtonClickEvent OnJoyButtonClick { get; set; }
        ARStandInput.JoyButtonUpEvent OnJoyButtonUp { get; set; }
        ARStandInput.GyroscopeEvent OnGyroscopeChanged { get; set; }

        /// <summary>
        /// Read-only here, so callers read joystick state but change it only through OpenJoystick
        /// and CloseJoystick.
        /// </summary>
        bool JoystickState { get; }

        void OpenJoystick();

        void CloseJoystick();

        void CloseTouch();

        void OpenTouch();

    }
}
