/*
 * Two lazy singletons. Singletion creates a plain instance with new on first access.
 * SingletionUnity3d returns the component recorded by Awake, or makes a GameObject named after the
 * type that carries one when none is alive.
 */
using UnityEngine;

namespace CybeVan.Core.Tool
{
    /// <summary>
    /// 普通单例，首次使用时创建
    /// </summary>
    public class Singletion<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }
    }

    /// <summary>
    /// 组件单例，没有存活的实例时新建一个挂载它的GameObject
    /// </summary>
    public class SingletionUnity3d<T> : MonoBehaviour where T : SingletionUnity3d<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // UnityEngine.Object's == treats a destroyed component as null, so a destroyed
                // instance is replaced on the next access.
                if (instance == null)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }

        protected virtual void Awake()
        {
            // A later copy's Awake overwrites the stored instance, so the copy that woke last
            // wins.
            instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        protected virtual void OnApplicationQuit()
        {
        }
    }
}
