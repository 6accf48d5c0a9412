/*
 * Shows a picture-in-picture camera only while the local player's terror goat is active, and moves
 * it above and behind the swarm group's center each frame. The goat state event switches both the
 * camera object and the flag that gates per-frame positioning.
 */
using UnityEngine;

using JalraRia.SwarmLogic;

namespace JalraRia
{
	public class PictureInPictureCamera : MonoBehaviour
	{
        [SerializeField]
        private GameObject cameraObject;

        private bool allowRendering;

        #region Unity Methods
        void OnEnable()
        {
            TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
        }

        void OnDisable()
        {
            TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
        }

        private void Update()
        {
            if(!allowRendering)
            {
                return;
            }

            SetPosition();
        }
        #endregion

        #region Event Handlers
        private void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
        {
            // Events for goats in other players' groups are ignored.
            if(terrorGoat.GroupId != PhotonNetwork.player.ID)
            {
                return;
            }

            cameraObject.SetActive(isActive);
            allowRendering = isActive;
        }
        #endregion

        private void SetPosition()
        {
            Vector3 position = SwarmGroupController.Instance.GetGroupCenter();

            // A fixed height and a 20-unit pull-back, so a center of (10, 2, 5) becomes (10, 36,
            // -15).
            position.y = 36f;
            position.z -= 20f;

            transform.position = position;
        }
    }
}
