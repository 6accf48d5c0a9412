/*
 * Loads one of three worlds at random whenever the left mouse button is released outside UI, and
 * once automatically when the world map animation first stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HexMapRaycastSelector : MonoBehaviour {
    [SerializeField]
    Camera hexMapCamera;

    [SerializeField]
    LayerMask layerMask = -1;

    /// <summary>
    /// Stays false until the first automatic load succeeds.
    /// </summary>
    private bool isSelectedWorldOnStartLoaded = false;

    private void OnEnable() {
        WorldMapController.OnWorldMapAnimationStateChanged += HandleOnWorldMapAnimationStateChanged;
    }

    private void OnDisable() {
        WorldMapController.OnWorldMapAnimationStateChanged -= HandleOnWorldMapAnimationStateChanged;
    }

    private void LateUpdate() {

        if (Input.GetMouseButtonUp(0)) {
            SelectMap();
        }
    }

    private void HandleOnWorldMapAnimationStateChanged(bool isActive) {
        // If the pointer is over UI here, the flag stays false, so the next animation stop tries
        // again.
        if (isActive == false && isSelectedWorldOnStartLoaded == false) {
            if (EventSystem.current.IsPointerOverGameObject()) {
                return;
            }
            SelectMap();
            isSelectedWorldOnStartLoaded = true;
        }
    }

    private void SelectMap() {

        if (EventSystem.current.IsPointerOverGameObject() == true) {
            return;
        }

        // The integer Random.Range excludes its upper bound, so this yields 0, 1 or 2, one per
        // case.
        switch (Random.Range(0, 3)) {
            case 0:
                WorldMapController.Instance.LoadWorld(WorldMapController.World.Nurgrim);
                break;
            case 1:
                WorldMapController.Instance.LoadWorld(WorldMapController.World.Bjorn);
                break;
            case 2:
                WorldMapController.Instance.LoadWorld(WorldMapController.World.Mjolnar);
                break;
        }
    }
}
