using JalraRia;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonCollider : MonoBehaviour {
	PolygonCollider2D polygonCollider;
	GuiWorld guiWorldScript;
	Camera guiCamera;
	
	// Use this for initialization
	void Start () {
		polygonCollider = GetComponent<PolygonCollider2D>();
		guiWorldScript = GetComponent<GuiWorld>();
		GameObject guiCameraObject = GameObject.FindGameObjectWithTag("GuiCamera");
		guiCamera = guiCameraObject.GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
		if (guiWorldScript != null) {
			if (Input.GetMouseButtonDown(0)) {
				if (guiCamera == null) {
					return;
				}
				
				// Cancel if Fjord Dialog is open.
				if (FjordDialogController.Instance.IsFjordDialogOpen) {
					return;
				}
				
				// Clicks before the save game loads are ignored.
				if (SaveController.Instance == null || !SaveController.Instance.SavegameLoaded) {
					return;
				}
				
				if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen) {
					return;
				}

				// If we are over an UI, do not track 
				if (CheckIsOverUI()){
					return;
				}

				// Project through the GUI camera so the point lands in the same space as the
				// collider; z is dropped for 2D physics.
				Vector3 mousePos = guiCamera.ScreenToWorldPoint(Input.mousePosition);
				Vector2 mousePos2D = new Vector2(mousePos.x,mousePos.y);
				Collider2D col = Physics2D.OverlapPoint(mousePos2D);
				// OverlapPoint returns a single collider, so selection fires only when that
				// collider is this object's polygon, not just any hit.
				if (polygonCollider == col) {
					guiWorldScript.ActionSelectWorld();
				}
			}
		}
	}

	/// <summary>
	/// Treats the click as over the interface only when the currently selected object sits on the
	/// "UI" layer.
	/// </summary>
	private bool CheckIsOverUI() {

		GameObject clickedUIObject = EventSystem.current.currentSelectedGameObject;

		// Nothing found, not over UI.
		if (clickedUIObject == null) {
			return false;
		}

		// Over UI elements.
		return clickedUIObject.layer == LayerMask.NameToLayer("UI");
	}
}
