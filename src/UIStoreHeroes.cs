/*
 * Component with empty Start and Update, adding no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStoreHeroes : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
