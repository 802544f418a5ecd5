using UnityEngine;

namespace CybeVan.Core.ScriptEngine
{
    /// <summary>
    /// 热更脚本引擎组件
    /// </summary>
    public class EngineComponent : MonoBehaviour
    {
    }
}
