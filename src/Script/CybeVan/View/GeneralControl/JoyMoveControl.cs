/*
 * Switches input from touch to a joystick while this control plays, and steers the target model
 * with that joystick. Play can lock image tracking, and it can add a GyroController to the main
 * camera after saving the camera's local transform. Joystick moves become small steps of the model
 * in the scene handle's local space, with the stick axes remapped by the angle between the handle
 * and the AR camera. Button clicks go through the trigger list in order. Play subscribes JoyMove
 * and OnJoyBtnClick to the input singleton and Quit removes them, so the two calls must stay
 * paired.
 */
using CybeVan;
using CybeVan.Attribute;
using CybeVan.Core.Input;
using CybeVan.Core.Tool;
using CybeVan.GeneralControl;
using CybeVan.Model;
using CybeVan.Track;
using System;
using UnityEngine;
namespace Assets.CybeVan.GeneralControl
{
    /// <summary>
    /// 当识别图移动时的模型显示控制器
    /// </summary>
    [Serializable]
    public class JoyMoveControl : BaseControl
    {

        /// <summary>
        /// 是否控制摄像头移动
        /// </summary>
        [SerializeField]
        [Label("启动陀螺仪控制摄像头")]
        private bool isEnableCameraMove = true;
        /// <summary>
        /// 摇杆控制移动速度
        /// </summary>
        [SerializeField]
        private float moveSpeed = 1;
        /// <summary>
        /// 是否锁定视图，当视图锁定时，发现失去视图不会导致模型消失
        /// </summary>
        [SerializeField]
        [Label("是否自动锁定")]
        private bool isLock = true;
        /// <summary>
        /// 是否通过控制器去移动摄像头，反之控制的是模型
        /// </summary>
        [SerializeField]
        [Label("摇杆控制摄像头移动")]
        private bool joyUseCameraMove = false;
        /// <summary>
        /// 是否通过摇杆控制摄像头移动时是否对准某个点
        /// </summary>
        [SerializeField]
        [Label("控制摄像头移动时，摄像头对准目标")]
        private GameObject cameraLookTarget = null;
        /// <summary>
        /// 摄像头的坐标
        /// </summary>
        private Vector3 position;
        /// <summary>
        /// 摄像头的缩放
        /// </summary>
        private Vector3 scale;
        /// <summary>
        /// 摄像头的朝向
        /// </summary>
        private Quaternion rotation;
        /// <summary>
        /// 按钮点击触发器
        /// </summary>
        [System.Serializable]
        public class BtnClickTrigger
        {
            [SerializeField]
            private string btnName;
            [SerializeField]
            private AnimationClip playAnim;
            [SerializeField]
            private bool isScaleMaxTarget;
            [SerializeField]
            private float scaleMaxNumber = 30;
            [SerializeField]
            private bool isScaleMinTarget;
            /// <summary>
            /// This field has no SerializeField, so Unity does not serialize it and the lower scale
            /// limit stays at 0.3.
            /// </summary>
            private float scaleMinNumber = 0.3f;
            [SerializeField]
            private float scaleNumber;
            [SerializeField]
            private bool isUnLock;
            /// <summary>
            /// 当前是否可以触发
            /// </summary>
            /// <returns></returns>
            public bool CanAndPlay(ARModel target, string animName, string name)
            {
                // Any name match returns true, even when no branch acts, which stops the loop in
                // OnJoyBtnClick. The first trigger with a matching name therefore wins, and later
                // triggers with the same name never run.
                if (btnName == name)
                {
                    // Playing an animation takes priority: when a clip is set and a state name is
                    // given, unlocking and scaling are skipped. With a clip but a null or empty
                    // state name, control falls through to the unlock and scale branches.
                    if (playAnim != null && !string.IsNullOrEmpty(animName))
                    {
                        // The clip's name is used to look up a play control on the target, and
                        // nothing plays if that lookup gives null.
                        AnimPlayControl playControl = target[playAnim.name];
                        if (playControl != null)
                        {
                            playControl.IsDeplayJump = true;
                            playControl.JumpAnimation = animName;
                            playControl.Play(true);
                        }
                    }
                    else if (isUnLock)
                    {
                        TrackResultCache.ImageLock = false;
                    }
                    else
                    {
                        if (isScaleMaxTarget)
                        {
                            Vector3 scale = target.transform.localScale;
                            // Each click grows all axes by scaleNumber times deltaTime. For
                            // example, scaleNumber 30 at a deltaTime of 0.02 adds 0.6 per axis.
                            // Only x is compared with the cap, but the clamp sets all three axes.
                            scale += Vector3.one * scaleNumber * Time.deltaTime;
                            if (scale.x > scaleMaxNumber)
                                scale.z = scale.y = scale.x = scaleMaxNumber;
                            target.transform.localScale = scale;
                        }
                        else if (isScaleMinTarget)
                        {
                            Vector3 scale = target.transform.localScale;
                            // This mirrors the growth branch: x alone is checked against
                            // scaleMinNumber, and the clamp resets all three axes to it.
                            scale -= Vector3.one * scaleNumber * Time.deltaTime;
                            if (scale.x < scaleMinNumber)
                                scale.z = scale.y = scale.x = scaleMinNumber;
                            target.transform.localScale = scale;
                        }
                    }
                    return true;

                }
                return false;
            }
            public override string ToString()
            {
                return btnName == null ? "未命名" : btnName;
            }

        }
        [Serializable]
        public class BtnClickTriggerCollection : ArrayTemplate<BtnClickTrigger>
        {
        }

        [SerializeField]
        [Collection("按钮控制", typeof(BtnClickTrigger))]
        [ObjectDefineDraw(null)]
        private BtnClickTriggerCollection triggerCollection = null;
        public override void Play(bool isForce)
        {
            base.Play(isForce);
            // A locked image stays tracked after the target is lost. The unlock trigger or other
            // code must clear this lock.
            if (isLock)
            {
                TrackResultCache.ImageLock = true;
            }
            if (isEnableCameraMove)
            {
                Camera maincamera = Camera.main;
                if (maincamera != null)
                {
                    // The camera's local transform is saved before the gyro takes over, so that
                    // Quit can put it back.
                    position = maincamera.transform.localPosition;
                    scale = maincamera.transform.localScale;
                    rotation = maincamera.transform.localRotation;
                    maincamera.gameObject.AddComponent<GyroController>();
                }
            }
            // Touch is turned off and the joystick on; Quit does the reverse.
            Singletion<ARStandInput>.Instance.CloseTouch();
            Singletion<ARStandInput>.Instance.OpenJoy();
            Singletion<ARStandInput>.Instance.OnJoyMove += JoyMove;
            Singletion<ARStandInput>.Instance.OnJoyButtonClick += OnJoyBtnClick;
        }
        private void OnJoyBtnClick(string btnName)
        {
            if (triggerCollection != null && triggerCollection.Count > 0)
                for (int i = 0; i < triggerCollection.Count; i++)
                {
                    // A missing state passes null as the animation name, which routes the trigger
                    // past its animation branch.
                    if (triggerCollection[i].CanAndPlay(target, state == null ? null : state.name, btnName))
                        break;
                }
        }


        private GameObject arcamera;
        private void JoyMove(Vector2 delta)
        {
            if (target != null)
            {
                if (target.gameObject.activeSelf)
                {
                    AnimPlayControl control = target.AnimCollection.MoveAnim;
                    if (control != null)
                        control.Play(false);
                    if (null == arcamera)
                    {
                        // The Vuforia behaviour's object is looked up once, on the first move, and
                        // then cached as the camera reference for the angle.
                        arcamera = UnityEngine.Object.FindObjectOfType<Vuforia.VuforiaAbstractBehaviour>().gameObject;
                    }
                    Vector2 newcal = delta;
                    //计算当前模型与移动的角度
                    double modelangles = getAngle(target.Scene.Handle.transform.right, arcamera.transform.right);

                    // Angles split into 90-degree sectors. From 135 to 225 both axes are inverted,
                    // and the 225–315 and 45–135 sectors swap axes in opposite senses. Anything
                    // else, including angles of exactly 45, 135, 225 or 315, keeps the raw delta.
                    // For example, delta (1,0) at 90 degrees becomes (0,-1).
                    if (modelangles > 135 && modelangles < 225)
                    {
                        newcal.x = -delta.x;
                        newcal.y = -delta.y;
                    }
                    if (modelangles > 225 && modelangles < 315)
                    {
                        newcal.x = -delta.y;
                        newcal.y = delta.x;
                    }
                    if (modelangles > 45 && modelangles < 135)
                    {
                        newcal.x = delta.y;
                        newcal.y = -delta.x;
                    }






                    // The target's world position is converted into the handle's local space, so
                    // the step is taken on the handle's x/z plane.
                    Vector3 pos = target.Scene.Handle.transform.worldToLocalMatrix
                        .MultiplyPoint(target.transform.position);

                    // The step keeps local y and scales x/z by moveSpeed times deltaTime divided
                    // by 40. With moveSpeed 1, deltaTime 0.02 and a full stick, the step is 0.0005
                    // units.
                    Vector3 lookat = new Vector3(pos.x + newcal.x * moveSpeed* Time.deltaTime / 40, pos.y, pos.z + newcal.y * moveSpeed * Time.deltaTime / 40);
                    Quaternion current = Quaternion.LookRotation(lookat - pos);
                    // The model turns toward its movement direction by at most 15 degrees per
                    // call.
                    target.transform.localRotation = Quaternion.RotateTowards(target.transform.localRotation, current, 15);
                    target.transform.position = target.Scene.Handle.transform.localToWorldMatrix.MultiplyPoint(lookat);
                }
            }
        }
        /// <summary>
        /// arcamera.transform.right和Model1.transform.right两向量之间的夹角
        /// </summary>
        /// <returns></returns>
        double getAngle(Vector3 modelVec, Vector3 cameraVec)
        {
            // The dot product serves as the cosine, which holds only for unit vectors such as
            // transform.right. Acos yields 0 to 180 degrees.
            double cosx = modelVec.x * cameraVec.x + modelVec.y * cameraVec.y + modelVec.z * cameraVec.z;
            double angle = Math.Acos(cosx) * 180 / Math.PI;
            // A negative camera x mirrors the result into 180 to 360 degrees. For example, 60
            // becomes 300.
            if (cameraVec.x < 0)
            {
                angle = 360 - angle;
            }
            return angle;
        }
        public override void Quit()
        {
            base.Quit();
            Singletion<ARStandInput>.Instance.OnJoyMove -= JoyMove;
            Singletion<ARStandInput>.Instance.OnJoyButtonClick -= OnJoyBtnClick;
            Singletion<ARStandInput>.Instance.OpenTouch();
            Singletion<ARStandInput>.Instance.CloseJoy();
            if (isEnableCameraMove)
                if (Camera.main != null)
                {
                    Camera maincamera = Camera.main;
                    if (maincamera != null)
                    {
                        // The camera transform is restored only when a GyroController is actually
                        // found and destroyed.
                        GyroController gy = maincamera.GetComponent<GyroController>();
                        if (gy != null)
                        {
                            UnityEngine.Object.Destroy(gy);
                            maincamera.transform.localPosition = position;
                            maincamera.transform.localScale = scale;
                            maincamera.transform.localRotation = rotation;
                        }
                    }
                }
        }
    }
}
