using UnityEngine;


public class RockController : MonoBehaviour
{
    /// <summary>
    /// The Rock prefab is 3D object in the scene.
    /// </summary>
    [SerializeField]
    GameObject rockPrefab;
    [SerializeField]
    private int spaceToMaximumScale = 30;
    [SerializeField]
    private int spaceBetweenRocks = 27;

    void OnEnable()
    {
        EnvironmentController.OnInitEnvironment += InitRocks;
    }
    
    void OnDisable()
    {
        EnvironmentController.OnInitEnvironment -= InitRocks;
    }

    /// <summary>
    /// Inits the rocks by using the given dimensions.
    /// Will be called when the scene loads.
    /// </summary>
    /// <param name="dimension">Dimension.</param>
    private void InitRocks(Vector2 dimension, int seed)
    {
        // Reseeding makes rock placement repeat for the same seed, and it resets the shared
        // UnityEngine.Random state.
        Random.seed = seed;

        // Construct Rocks
        int scaleIntervalWidth = Mathf.CeilToInt((dimension.x - this.spaceToMaximumScale) / spaceBetweenRocks);
        int scaleIntervalHeight = Mathf.CeilToInt((dimension.y - this.spaceToMaximumScale) / spaceBetweenRocks);
        for (int x = 0; x < scaleIntervalWidth; x++)
        {
            for (int y = 0; y < scaleIntervalHeight; y++)
            {
                GameObject rockInstantiate = (GameObject)Instantiate(this.rockPrefab);
                rockInstantiate.transform.parent = this.transform;
                // The ±10 jitter is wider than a third of the 27 spacing, so neighbouring rocks
                // can come within 7 units of each other.
                rockInstantiate.transform.position = new Vector3(-(dimension.x / 2f) + this.spaceToMaximumScale + (x * spaceBetweenRocks + Random.Range(-10f, 10f)), 1.54f, -(dimension.y / 2f) + this.spaceToMaximumScale + (y * spaceBetweenRocks + Random.Range(-10f, 10f)));
                rockInstantiate.transform.localEulerAngles = this.rockPrefab.transform.localEulerAngles;
            }
        }
    }
}
