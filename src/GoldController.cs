/*
 * Spawns a grid of gold pickups under this object whenever EnvironmentController raises its init
 * event, jittering each position with Random and giving each pickup an ID built from its grid
 * cell.
 */
using JalraRia.Pickups;
using UnityEngine;


public class GoldController : MonoBehaviour
{
    /// <summary>
    /// The Gold prefab is 3D object in the scene.
    /// </summary>
    [SerializeField]
    GameObject goldPrefab;
    [SerializeField]
    private int spaceToMaximumScale = 30;
    [SerializeField]
    private int spaceBetweenGold = 40;

    void OnEnable()
    {
        EnvironmentController.OnInitEnvironment += InitGold;
    }
    
    void OnDisable()
    {
        EnvironmentController.OnInitEnvironment -= InitGold;
    }

    /// <summary>
    /// Inits the gold by using the given dimensions.
    /// Will be called when the scene loads.
    /// </summary>
    /// <param name="dimension">Dimension.</param>
    private void InitGold(Vector2 dimension, int seed)
    {
        // Construct Gold
        int scaleIntervalWidth = Mathf.CeilToInt((dimension.x - this.spaceToMaximumScale) / spaceBetweenGold);
        // Counts round up: a 200-wide area gives ceil(170 / 40) = 5 columns, and an area 30 or
        // less wide gives no gold.
        int scaleIntervalHeight = Mathf.CeilToInt((dimension.y - this.spaceToMaximumScale) / spaceBetweenGold);
        for (int x = 0; x < scaleIntervalWidth; x++)
        {
            for (int y = 0; y < scaleIntervalHeight; y++)
            {
                GameObject goldInstantiate = (GameObject)Instantiate(this.goldPrefab);
                goldInstantiate.transform.parent = this.transform;
                // Jitter uses Random in whatever state it is in, because this method sets no seed.
                goldInstantiate.transform.position = new Vector3(-(dimension.x / 2f) + this.spaceToMaximumScale + (x * spaceBetweenGold + Random.Range(-10f, 10f)), 1f, -(dimension.y / 2f) + this.spaceToMaximumScale + (y * spaceBetweenGold + Random.Range(-10f, 10f)));
                goldInstantiate.transform.localEulerAngles = this.goldPrefab.transform.localEulerAngles;
                Gold gold = goldInstantiate.GetComponent<Gold>();
                // Column 2, row 4 gives 3 * 1000 + 5 = 3005; IDs stay distinct while there are at
                // most 999 rows.
                gold.ID = 1000 * (x + 1) + (y + 1);
            }
        }
    }
}
