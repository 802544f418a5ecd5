/*
 * Static helpers for GameObjects: a search up the parent chain for a component, a conversion of a
 * screen point to a world point at a target's depth, and the combined renderer bounds of an object
 * tree.
 */
using UnityEngine;

namespace CybeVan.Core.Tool
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class CybeVanTool
    {
        /// <summary>
        /// 从自身开始向父节点查找组件
        /// </summary>
        public static T FindToParentComponent<T>(this GameObject gameObject) where T : Component
        {
            // The search starts at the object itself and stops at the root; null means no object
            // on that path has the component.
            for (Transform tf = gameObject.transform; tf != null; tf = tf.parent)
            {
                T component = tf.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return null;
        }

        /// <summary>
        /// 屏幕坐标在目标深度处的世界坐标（主摄像机）
        /// </summary>
        public static Vector3 GetWorldPos(Vector2 screenPosition, Transform target)
        {
            return GetWorldPos(null, screenPosition, target);
        }

        /// <summary>
        /// 屏幕坐标在目标深度处的世界坐标，camera为空时使用主摄像机
        /// </summary>
        public static Vector3 GetWorldPos(Camera camera, Vector2 screenPosition, Transform target)
        {
            camera = camera == null ? Camera.main : camera;
            // The z from WorldToScreenPoint is the target's depth along the camera's view, so the
            // returned point lies at the same depth as the target, under the given screen
            // position.
            float depth = camera.WorldToScreenPoint(target.position).z;
            return camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, depth));
        }

        /// <summary>
        /// 物体及其子物体所有渲染器的包围盒大小和中心
        /// </summary>
        public static void GetObjectSize(GameObject gameObject, out Vector3 size, out Vector3 center)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            // Starting from the first renderer's bounds keeps the object's own position out of the
            // result. With no renderers, the size is zero and the centre is the object's position.
            // Inactive children are included.
            Bounds bounds = renderers.Length > 0 ? renderers[0].bounds : new Bounds(gameObject.transform.position, Vector3.zero);
            foreach (Renderer renderer in renderers)
                bounds.Encapsulate(renderer.bounds);
            size = bounds.size;
            center = bounds.center;
        }
    }
}
