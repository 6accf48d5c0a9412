/*
 * Spawns a grid of barrel prefab copies under this object whenever EnvironmentController raises
 * its init event, jittering each position with Random seeded from the event.
 */
using UnityEngine;


public class BarrelController : MonoBehaviour
{
    /// <summary>
    /// The Rock prefab is 3D object in the scene.
    /// </summary>
    [SerializeField]
    GameObject barrelPrefab;
    [SerializeField]
    private int spaceToMaximumScale = 30;
    [SerializeField]
    private int spaceBetweenBarrels = 42;

    void OnEnable()
    {
        EnvironmentController.OnInitEnvironment += InitBarrels;
    }
    
    void OnDisable()
    {
        EnvironmentController.OnInitEnvironment -= InitBarrels;
    }

    /// <summary>
    /// Inits the Barrels by using the given dimensions.
    /// Will be called when the scene loads.
    /// </summary>
    /// <param name="dimension">Dimension.</param>
    private void InitBarrels(Vector2 dimension, int seed)
    {
        // Seeding first makes the Random.Range offsets below repeat for the same seed value.
        Random.seed = seed;

        // Construct Barrels
        int scaleIntervalWidth = Mathf.CeilToInt((dimension.x - this.spaceToMaximumScale) / spaceBetweenBarrels);
        // Column and row counts round the float quotient up: width 200 gives ceil(170 / 42) = 5,
        // and a width of 30 or less gives none.
        int scaleIntervalHeight = Mathf.CeilToInt((dimension.y - this.spaceToMaximumScale) / spaceBetweenBarrels);
        for (int x = 0; x < scaleIntervalWidth; x++)
        {
            for (int y = 0; y < scaleIntervalHeight; y++)
            {
                GameObject barrelInstantiate = (GameObject)Instantiate(this.barrelPrefab);
                barrelInstantiate.transform.parent = this.transform;
                // X bases for width 200 run -70, -28, 14, 56, 98, and each is moved up to 10 units
                // either way; z works the same way.
                barrelInstantiate.transform.position = new Vector3(-(dimension.x / 2f) + this.spaceToMaximumScale + (x * spaceBetweenBarrels + Random.Range(-10f, 10f)), 1.35f, -(dimension.y / 2f) + this.spaceToMaximumScale + (y * spaceBetweenBarrels + Random.Range(-10f, 10f)));
                barrelInstantiate.transform.localEulerAngles = this.barrelPrefab.transform.localEulerAngles;
            }
        }
    }
}
