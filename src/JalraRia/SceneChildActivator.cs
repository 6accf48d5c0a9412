/*
 * Exposes a GameObject reference assigned in the Unity inspector through GetChildObject.
 */
using UnityEngine;

namespace JalraRia
{
    public class SceneChildActivator : MonoBehaviour
    {
        [SerializeField]
        private GameObject childObject;

        public GameObject GetChildObject()
        {
            return childObject;
        }
    }
}
