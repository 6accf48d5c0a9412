/*
 * When clicked, the tutorial tile button hides itself and asks the hex grid to select the tutorial
 * enemy tile as if it had been tapped. It then raises the static clicked event.
 */
using UnityEngine;

public class TutorialHexMapTileButton : MonoBehaviour {
  [SerializeField]
  private GameObject button;

  public delegate void OnTutorialHexMapTileClickedHandler();

  public static event OnTutorialHexMapTileClickedHandler OnTutorialHexMapTileClicked;

  public void ActionClicked() {
    button.SetActive(false);
    WorldMapController.Instance.GetHexGridBehaviour().RemoteTriggeredTileSelection(TutorialController.Instance.TutorialEnemyTile);
    if (OnTutorialHexMapTileClicked != null) {
      OnTutorialHexMapTileClicked();
    }
  }
}
