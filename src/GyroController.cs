/*
 * Sets its object's local rotation to each gyroscope attitude from the stand input while the
 * component is enabled; OnDisable unsubscribes, so a disabled object stops turning.
 */
using UnityEngine;

namespace CybeVan.Core.Input
{
    /// <summary>
    /// 陀螺仪控制：启用时按陀螺仪姿态旋转所在物体
    /// </summary>
    public class GyroController : MonoBehaviour
    {
        void OnEnable()
        {
            ARStandInput.Instance.OnGyroscopeChanged += onGyroscopeChanged;
        }

        void OnDisable()
        {
            ARStandInput.Instance.OnGyroscopeChanged -= onGyroscopeChanged;
        }

        private void onGyroscopeChanged(Quaternion attitude)
        {
            transform.localRotation = attitude;
        }
    }
}
