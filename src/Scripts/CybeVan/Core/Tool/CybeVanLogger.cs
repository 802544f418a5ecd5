/*
 * An extension method that lets any object log itself through Debug.Log, written as value.Log().
 */
using UnityEngine;

namespace CybeVan.Core.Tool
{
    /// <summary>
    /// 日志输出
    /// </summary>
    public static class CybeVanLogger
    {
        public static void Log(this object message)
        {
            Debug.Log(message);
        }
    }
}
