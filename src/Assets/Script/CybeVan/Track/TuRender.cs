/*
 * Unity component that only holds a public array of GameObject references.
 */
using UnityEngine;

namespace CybeVan.Track
{
    //可以被不现实的情况下使用的render结构
    public class TuRender : MonoBehaviour
    {
        public GameObject[] mRenders = null;
    }
}
