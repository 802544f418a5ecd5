/*
 * Defines a script contract mirroring Unity MonoBehaviour messages, where every callback receives
 * the GameObject it runs for as an explicit trailing argument. Init prepares the script from
 * either a GameObject or a TextAsset, and Exit ends it.
 */
using UnityEngine;

namespace CybeVan.Core.ScriptEngine
{
    public interface IScript
    {
        void Init(GameObject go);
        void Init(TextAsset asset);

        void Exit();

        /// <summary>
        /// Exposes the GameObject the script is bound to, separate from the GameObject passed to
        /// each callback.
        /// </summary>
        GameObject GameObject { get; }
        /// <summary>
        /// The callbacks below keep Unity message names and parameters, and add the GameObject
        /// last; collision and trigger messages come in both 3D and 2D variants.
        /// </summary>
        void Awake(GameObject go);
        void Update(GameObject go);
        void Start(GameObject go);
        void OnTriggerStay(Collider other, GameObject go);
        void OnTriggerExit2D(Collider2D collision, GameObject go);
        void OnTriggerExit(Collider other, GameObject go);
        void OnTriggerEnter2D(Collider2D collision, GameObject go);
        void OnTriggerStay2D(Collider2D collision, GameObject go);
        void OnTriggerEnter(Collider other, GameObject go);
        void OnTransformParentChanged(GameObject go);
        void OnTransformChildrenChanged(GameObject go);
        void OnEnable(GameObject go);
        void OnDisable(GameObject go);
        void OnDestroy(GameObject go);
        void OnCollisionStay2D(Collision2D collision, GameObject go);
        void OnCollisionStay(Collision collision, GameObject go);
        void OnCollisionExit2D(Collision2D collision, GameObject go);
        void OnCollisionExit(Collision collision, GameObject go);
        void OnCollisionEnter2D(Collision2D collision, GameObject go);
        void OnCollisionEnter(Collision collision, GameObject go);
    }
}
