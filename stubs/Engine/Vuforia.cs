// Stand-in for Vuforia: trackables and their events, the AR camera's pause, the camera device and its image.
// The host reports what the tracker sees and puts in the camera's frames. It is not Vuforia.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED,
        }

        [SerializeField]
        private string trackableName;
        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public string TrackableName
        {
            get { return trackableName; }
        }

        public Status CurrentStatus { get; private set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
        }

        /// <summary>
        /// The tracker reports a new status; a disabled target isn't tracked.
        /// </summary>
        public void OnTrackerUpdate(Status newStatus)
        {
            if (!enabled)
                return;
            Status previous = CurrentStatus;
            CurrentStatus = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToArray())
                handler.OnTrackableStateChanged(previous, newStatus);
        }
    }

    public class ImageTargetAbstractBehaviour : TrackableBehaviour
    {
        [SerializeField]
        private Vector2 size = new Vector2(1, 1);

        public Vector2 GetSize()
        {
            return size;
        }
    }

    public class VuforiaAbstractBehaviour : MonoBehaviour
    {
        private Action<bool> pauseCallbacks;

        public void RegisterOnPauseCallback(Action<bool> callback)
        {
            pauseCallbacks += callback;
        }

        public void UnregisterOnPauseCallback(Action<bool> callback)
        {
            pauseCallbacks -= callback;
        }

        private void OnApplicationPause(bool pause)
        {
            if (pauseCallbacks != null)
                pauseCallbacks(pause);
        }
    }

    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_TRIGGERAUTO,
            FOCUS_MODE_CONTINUOUSAUTO,
        }

        public enum CameraDirection
        {
            CAMERA_DEFAULT,
            CAMERA_BACK,
            CAMERA_FRONT,
        }

        private static readonly CameraDevice instance = new CameraDevice();
        private readonly HashSet<Image.PIXEL_FORMAT> formats = new HashSet<Image.PIXEL_FORMAT>();
        private Image frame;

        public static CameraDevice Instance
        {
            get { return instance; }
        }

        public FocusMode CurrentFocusMode { get; private set; }

        public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
        {
            if (enabled)
                formats.Add(format);
            else
                formats.Remove(format);
            return true;
        }

        public bool SetFocusMode(FocusMode mode)
        {
            CurrentFocusMode = mode;
            // This stub always accepts the focus mode; Vuforia returns false for a mode the device
            // doesn't support.
            return true;
        }

        public CameraDirection GetCameraDirection()
        {
            // Fixed to the back camera in this stub, unlike Vuforia, which reports the direction
            // the camera was started with.
            return CameraDirection.CAMERA_BACK;
        }

        /// <summary>
        /// The host puts in the camera's current frame.
        /// </summary>
        public void SetFrame(Image image)
        {
            frame = image;
        }

        public Image GetCameraImage(Image.PIXEL_FORMAT format)
        {
            return frame != null && frame.format == format && formats.Contains(format) ? frame : null;
        }
    }

    public class Image
    {
        public enum PIXEL_FORMAT
        {
            RGB888,
        }

        internal readonly PIXEL_FORMAT format;
        private readonly byte[] pixels;

        public Image(int width, int height, PIXEL_FORMAT format, byte[] pixels)
        {
            Width = width;
            Height = height;
            this.format = format;
            this.pixels = pixels;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void CopyToTexture(Texture2D texture)
        {
            texture.Load(pixels);
        }
    }
}
