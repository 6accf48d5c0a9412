/*
 * Each time it is enabled, spawns 10,000 copies of TestSprite in a 100 by 100 grid on the x-z
 * plane, spaced two units apart.
 */
using UnityEngine;

public class TestSpriteSwarm : MonoBehaviour
{
    [SerializeField]
    private GameObject TestSprite;

    private void OnEnable()
    {
        for (int i = 0; i < 100; i++) {
            for (int j = 0; j < 100; j++) {
                Instantiate(TestSprite, new Vector3(i * 2, 0, j * 2), Quaternion.identity);
            }
        }
    }
}
