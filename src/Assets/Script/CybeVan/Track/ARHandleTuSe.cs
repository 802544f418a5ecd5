/*
 * A colouring-card variant of ARHandle that opens the chosen scene only after it has captured a
 * camera frame. openScene starts tuseLoad, which lays the guide plane mPlaneTest over the target
 * and waits until all four of the target's corners project onto the screen within tolerance.
 * StartAutoFocus then triggers a focus, grabs an RGB888 frame and copies it into mCameraTexture.
 * It passes that texture, the plane's MVP matrix and scale factors to the TuRender renderers, then
 * opens the scene. Switching or closing a scene stops both coroutines and hides and detaches the
 * plane. The static m_RegisteredFormat flag is reset on pause, on a camera direction change and on
 * destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CybeVan.Core.Tool;
using CybeVan.Scene;
using Vuforia;
using System.Linq;

namespace CybeVan.Track
{
    [AddComponentMenu("CybeVan/Track/涂色识别卡")]
    public class ARHandleTuSe : ARHandle
    {
        public GameObject mPlaneTest;
        private Texture2D mCameraTexture;
        private UnityEngine.Coroutine runCoroutine;
        private UnityEngine.Coroutine focusCoroutine;
        private Image.PIXEL_FORMAT m_PixelFormat = Image.PIXEL_FORMAT.RGB888;
        private static bool m_RegisteredFormat = false;

		protected override void Start()
		{
            base.Start();

            // Allocated once and reused for every capture; RGB24 has three bytes per pixel, like
            // the RGB888 frame format.
            if (mCameraTexture == null)
				mCameraTexture = new Texture2D(1024, 1024, TextureFormat.RGB24, false);

			// Subscribes to Vuforia pause events so that the frame format and focus are reset
			// around pauses; OnDestroy unsubscribes.
			VuforiaAbstractBehaviour behaviour = (VuforiaAbstractBehaviour)FindObjectOfType(typeof(VuforiaAbstractBehaviour));
			if (behaviour)
			{
				behaviour.RegisterOnPauseCallback(OnQCARPause);
				hasRegistered = true;
			}
		}

		void OnQCARPause (bool bPause)
		{
			if (bPause)
			{
				CybeVanLogger.Log ("``````````AR paused.`````````");
				// The format is unregistered on pause, so the next tuseLoad registers it again.
				m_RegisteredFormat = false;
				CameraDevice.Instance.SetFrameFormat(m_PixelFormat, false);
			}
			else
			{
				CybeVanLogger.Log ("``````````AR restart``````````");
				// On resume, continuous autofocus is requested, with normal focus as the fallback
				// when the device refuses it.
				EnableContinuousAutoFocus();
			}
		}

		void EnableContinuousAutoFocus ()
		{
			if(CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
			{
				CybeVanLogger.Log("Set camera continuous successfully.");
			}
			else
			{
				CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
			}
		}

		protected override void openScene()
        {
            ARScene _scene = sceneSelect.GetScene(scenes, mode, showCount);

            if (_scene == null)
                closeScene();
            else
            {
                if (activeScene != null && activeScene != _scene && activeScene.IsActive)
                {
                    // Any pending capture for the old scene is stopped, and the guide plane is
                    // hidden and detached before that scene closes.
                    if (runCoroutine != null)
                    {
                        StopCoroutine(runCoroutine);
                        if (focusCoroutine != null)
                            StopCoroutine(focusCoroutine);
                        mPlaneTest.gameObject.SetActive(false);
                        mPlaneTest.transform.SetParent(null);
                        runCoroutine = null;
                    }
                    activeScene.Close();
                }
                activeScene = _scene;
            }

            // The scene is not opened here; StartAutoFocus opens it after a successful capture.
            if (activeScene != null && !activeScene.IsActive)
            {
                // A running check is stopped first, so only one tuseLoad is in progress.
                if (runCoroutine != null)
                {
                    StopCoroutine(runCoroutine);
                    if (focusCoroutine != null)
                        StopCoroutine(focusCoroutine);
                    mPlaneTest.gameObject.SetActive(false);
                    mPlaneTest.transform.SetParent(null);
                }

                runCoroutine = StartCoroutine(tuseLoad());
            }
        }

        static uint steadycountRef = 30;
        /// <summary>
        /// Tolerance as a fraction of the screen size, used by IsInScreen: corners may lie up to
        /// 10% of the width or height past an edge.
        /// </summary>
        static float ftorlance = 0.1f;

        private GameObject[] mRenders = null;

        public bool IsTracking
        {
            get
            {
                return imageTarget.CurrentStatus == TrackableBehaviour.Status.DETECTED ||
                                                          imageTarget.CurrentStatus == TrackableBehaviour.Status.TRACKED ||
                                                          imageTarget.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
            }
        }

		/// <summary>
		/// Captured when the component is constructed; tuseLoad compares against it to notice a
		/// camera switch.
		/// </summary>
		CameraDevice.CameraDirection cameraDirection = CameraDevice.Instance.GetCameraDirection();

        private IEnumerator tuseLoad()
        {
			// After a camera switch the frame format has to be registered again.
			if (CameraDevice.Instance.GetCameraDirection() != cameraDirection)
			{
				m_RegisteredFormat = false;
				cameraDirection = CameraDevice.Instance.GetCameraDirection();
			}

			if (!m_RegisteredFormat)
			{
				// Toggled off and then on to register the format, followed by a half-second wait
				// so that frames in this format can arrive.
				CameraDevice.Instance.SetFrameFormat(m_PixelFormat, false);
				CameraDevice.Instance.SetFrameFormat(m_PixelFormat, true);
				m_RegisteredFormat = true;

				yield return new WaitForSeconds(0.5f);
			}

            if (activeScene != null)
            {
                mPlaneTest.gameObject.SetActive(true);
                mPlaneTest.transform.SetParent(transform);

                var im = imageTarget as ImageTargetAbstractBehaviour;
                if (im == null)
                {
                    yield break;
                }

                Vector2 sc = im.GetSize();

                // Matches the plane to the target's aspect: a target sized 2 by 1 gives a scale of
                // (1, 0.5, 1).
                mPlaneTest.transform.localScale = new Vector3(1, sc.y / sc.x, 1);
                mPlaneTest.transform.localPosition = Vector3.zero;

                while (IsTracking)
                {
                    // Corners are the world position plus and minus half the local scale, on x and
                    // y only.
                    var planePos = transform.position;
                    var parentscal = transform.localScale;
                    var widscale = parentscal.x / 2.0f;
                    var heightscale = parentscal.y / 2.0f;

                    Vector2 toplef;
                    toplef.x = planePos.x - widscale;
                    toplef.y = planePos.y + heightscale;

                    Vector2 topright;
                    topright.x = planePos.x + widscale;
                    topright.y = planePos.y + heightscale;

                    Vector2 bottomleft;
                    bottomleft.x = planePos.x - widscale;
                    bottomleft.y = planePos.y - heightscale;

                    Vector2 bottomright;
                    bottomright.x = planePos.x + widscale;
                    bottomright.y = planePos.y - heightscale;

                    var toplefTrans = (Vector2)Camera.main.WorldToScreenPoint(toplef);
                    var toprightTrans = (Vector2)Camera.main.WorldToScreenPoint(topright);
                    var bottomleftTrans = (Vector2)Camera.main.WorldToScreenPoint(bottomleft);
                    var bottomrightTrans = (Vector2)Camera.main.WorldToScreenPoint(bottomright);

                    // All four corners must be on screen before capture; otherwise the plane is
                    // tinted and checked again on the next frame.
                    if (IsInScreen(toplefTrans) && IsInScreen(toprightTrans) && IsInScreen(bottomleftTrans) && IsInScreen(bottomrightTrans))
                    {
                        mPlaneTest.GetComponent<Renderer>().enabled = true;
                        mPlaneTest.GetComponent<Renderer>().material.color = new Color(0, 220, 0, 0.3f);

                        // Takes the renderers of the first TuRender under this object, inactive
                        // ones included; First throws if there is none.
                        mRenders = GetComponentsInChildren<TuRender>(true).First().mRenders;

                        // Waits for the focus-and-capture coroutine to finish, then leaves the
                        // loop.
                        yield return focusCoroutine = StartCoroutine(StartAutoFocus());

                        break;
                    }
                    else
                    {
                        mPlaneTest.GetComponent<Renderer>().material.color = new Color(220, 0, 0, 0.3f);
                        mPlaneTest.GetComponent<Renderer>().enabled = true;

                        // Yielding a non-null value resumes on the next frame.
                        yield return 1;
                    }
                }

                // Reached after a capture or once tracking stops; the guide plane is hidden and
                // detached in both cases.
                runCoroutine = null;
                mPlaneTest.transform.SetParent(null);
                mPlaneTest.gameObject.SetActive(false);
            }
        }

        protected override void closeScene()
        {
            // The base method closes the scene only while the target is enabled, but the capture
            // coroutines are stopped either way.
            base.closeScene();

            if (runCoroutine != null)
            {
                StopCoroutine(runCoroutine);
                if (focusCoroutine != null)
                    StopCoroutine(focusCoroutine);
                mPlaneTest.gameObject.SetActive(false);
                mPlaneTest.transform.SetParent(null);
            }
        }

        private uint steadycount = 0;
        private uint moduleStat = 0;

        private IEnumerator StartAutoFocus()
        {
            // Triggers a single autofocus and waits one second for it; a frame is captured only if
            // the target is still tracked.
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);

            yield return new WaitForSeconds(1.0f);
			if (IsTracking)
			{
				CameraDevice cam = CameraDevice.Instance;
				Image image = cam.GetCameraImage(m_PixelFormat);
				var i = 0;

				// Up to 3 retries, each re-registering the format and waiting one second, so it
				// gives up after about 3 extra seconds.
				while (image == null && i < 3)
				{
					CameraDevice.Instance.SetFrameFormat (m_PixelFormat, false);

					CybeVanLogger.Log(m_PixelFormat + " image is not available yet");

					CameraDevice.Instance.SetFrameFormat (m_PixelFormat, true);

					yield return new WaitForSeconds(1.0f);

					image = cam.GetCameraImage(m_PixelFormat);
					i ++;
				}
				

				if (image == null)
				{
					CybeVanLogger.Log("set image is not available yet.... int reset image format");
				}
				else
				{
					CybeVanLogger.Log("set render and open...");
					SetMaterialRender(image);

					// The guide plane is hidden and the scene opened only once the renderers have
					// the frame.
					steadycount = 0;
					mPlaneTest.GetComponent<Renderer>().enabled = false;

					activeScene.Open();
				}
			}
			else
			{
				mPlaneTest.gameObject.SetActive(false);
				mPlaneTest.transform.SetParent(null);
			}

            // Continuous autofocus is restored whatever the outcome.
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        }

        private bool IsInScreen(Vector2 pos)
        {
            // For a 1920 by 1080 screen, x must lie within (-192, 2112) and y within (-108, 1188).
            float offsetWidth = Screen.width * ftorlance;
            float offsetHeight = Screen.height * ftorlance;

            if (pos.x > -offsetWidth && pos.x < Screen.width + offsetWidth && pos.y > -offsetHeight && pos.y < Screen.height + offsetHeight)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void SetMaterialRender(Image image)
        {
            CybeVanLogger.Log("set render...");
            // Projection, view and the guide plane's model matrix are combined into one MVP
            // matrix, which goes to each material as _MATRIX_MVP.
            var projMatrix = GL.GetGPUProjectionMatrix(Camera.main.projectionMatrix, false);
            var worldToCamera = Camera.main.worldToCameraMatrix;
            var localToWorld = mPlaneTest.GetComponent<Renderer>().localToWorldMatrix;

            var matrixMVP = projMatrix * worldToCamera * localToWorld;

            // Compares the image's height/width with the screen's width/height and gives the
            // larger one a scale of 1; a 640x480 frame on a 1920x1080 screen gives 0.75 vs 1.78,
            // so fScaleX is about 0.42 and fScaleY is 1.
            float fImgHByFImgW = image.Height * 1.0f / image.Width;
            float fScrnWByFScrnH = Screen.width * 1.0f / Screen.height;
            float fScaleX = 0.0f;
            float fScaleY = 0.0f;

            if (fImgHByFImgW > fScrnWByFScrnH)
            {
                fScaleX = 1.0f;
                fScaleY = fScrnWByFScrnH / fImgHByFImgW;
            }
            else
            {
                fScaleX = fImgHByFImgW / fScrnWByFScrnH;
                fScaleY = 1.0f;
            }

			// Apply uploads the copied pixels before the materials use the texture.
			image.CopyToTexture(mCameraTexture);
			mCameraTexture.Apply();

			var tmpdata = mCameraTexture.GetRawTextureData();
			CybeVanLogger.Log(" tmpdata 100 is " + tmpdata[100] + " 200 is " + tmpdata[200]);

            // Every TuRender renderer receives the same scale factors, matrix and texture.
            foreach (var item in mRenders)
            {
                item.GetComponent<Renderer>().material.SetFloat("_xScale", fScaleX);
                item.GetComponent<Renderer>().material.SetFloat("_yScale", fScaleY);
                item.GetComponent<Renderer>().material.SetMatrix("_MATRIX_MVP", matrixMVP);
                item.GetComponent<Renderer>().material.mainTexture = mCameraTexture;
            }

            CybeVanLogger.Log(" image not null and copy texture.");
        }

        private static bool hasRegistered = false;

        public void OnDestroy()
        {
            // Clears the shared format flag so the next instance registers the format again; the
            // frame format is switched off only when this instance still held a texture.
            m_RegisteredFormat = false;

            if (mCameraTexture != null)
            {
                Destroy(mCameraTexture);
                mCameraTexture = null;
                CameraDevice.Instance.SetFrameFormat(m_PixelFormat, false);
            }

            hasRegistered = false;

            // Removes the pause callback added in Start.
            VuforiaAbstractBehaviour behaviour = (VuforiaAbstractBehaviour)FindObjectOfType(typeof(VuforiaAbstractBehaviour));
            if (behaviour)
                behaviour.UnregisterOnPauseCallback(OnQCARPause);
        }
    }
}
