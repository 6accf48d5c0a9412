using System;
using UnityEngine;

/// <summary>
/// The battlefield: a rectangle of the given dimension (x wide, z deep) centred on the origin.
/// At start it raises OnInitEnvironment with the dimension and the room's seed, so every client
/// lays out trees, rocks, barrels and gold the same; it answers the border normal for a position
/// outside the rectangle and the scene's obstacles.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    public delegate void OnInitEnvironmentHandler(Vector2 dimension, int seed);

    public static event OnInitEnvironmentHandler OnInitEnvironment;

    public static EnvironmentController Instance;

    [SerializeField]
    private Vector2 environmentDimension = new Vector2(300f, 300f);

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        InitEnvironment();
    }

    /// <summary>
    /// Raises OnInitEnvironment with the dimension and the seed of the room (0 without a room or
    /// a "Seed" property).
    /// </summary>
    public void InitEnvironment()
    {
        if (OnInitEnvironment != null)
        {
            OnInitEnvironment(environmentDimension, GetRoomSeed());
        }
    }

    public Vector2 GetEnvironmentDimension()
    {
        return environmentDimension;
    }

    /// <summary>
    /// The direction back into the field for a position past its border (a corner gives the
    /// diagonal); zero inside the field.
    /// </summary>
    public Vector3 GetEnvironemtBorderCollisionNormal(Vector3 position)
    {
        Vector3 normal = Vector3.zero;
        float halfWidth = environmentDimension.x / 2f;
        float halfDepth = environmentDimension.y / 2f;

        if (position.x > halfWidth)
        {
            normal.x = -1f;
        }
        else if (position.x < -halfWidth)
        {
            normal.x = 1f;
        }

        if (position.z > halfDepth)
        {
            normal.z = -1f;
        }
        else if (position.z < -halfDepth)
        {
            normal.z = 1f;
        }

        return normal.normalized;
    }

    /// <summary>
    /// The scene's objects tagged "Obstacle".
    /// </summary>
    public GameObject[] GetSceneObstacles()
    {
        return GameObject.FindGameObjectsWithTag("Obstacle");
    }

    private static int GetRoomSeed()
    {
        if (PhotonNetwork.room == null || PhotonNetwork.room.customProperties == null)
        {
            return 0;
        }

        object seed;
        PhotonNetwork.room.customProperties.TryGetValue("Seed", out seed);
        long parsed;
        if (seed != null && long.TryParse(seed.ToString(), out parsed))
        {
            return (int)parsed;
        }
        return 0;
    }
}
