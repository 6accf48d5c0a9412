using UnityEngine;

/// <summary>
/// This script should be placed on any gameobject you want to symbolize in Unity Scene editor
/// </summary>
public class EditorGizmo : MonoBehaviour
{
    /// <summary>
    /// Size of the object.
    /// </summary>
    [SerializeField]
    private float size = 0.0f;

    /// <summary>
    /// Color of the object.
    /// </summary>
    [SerializeField]
    private Color color = Color.cyan;

    /// <summary>
    /// Enum representing two types of visual gizmos: cube, sphere.
    /// </summary>
    [SerializeField]
    private GizmoType type = GizmoType.Sphere;

    /// <summary>
    /// Draws object based on the input parameters.
    /// </summary>
    private void OnDrawGizmos()
    {
        // Draws in the Scene view only and has no effect in builds. A size of 0 draws nothing
        // visible.
        Gizmos.color = color;

        // Any value other than Cube or Sphere draws nothing.
        switch (type)
        {
            case GizmoType.Cube:
                Gizmos.DrawWireCube(transform.position, Vector3.one * size);
                break;
            case GizmoType.Sphere:
                Gizmos.DrawWireSphere(transform.position, size);
                break;
        }
    }

    /// <summary>
    /// Specifies the type of gizmo.
    /// </summary>
    public enum GizmoType
    {
        Cube,
        Sphere
    }
}
