/*
 * Shows or hides a picture-in-picture UI texture object as the local player's terror goat becomes
 * active or inactive.
 */
using UnityEngine;

using JalraRia.SwarmLogic;

namespace JalraRia.UI
{
	public class PictureInPictureTexture : MonoBehaviour
	{
        [SerializeField]
        private GameObject textureObject;

        #region Unity Methods
        void OnEnable()
        {
            TerrorGoat.OnTerrorGoatStateChanged += HandleOnTerrorGoatStateChanged;
        }

        void OnDisable()
        {
            TerrorGoat.OnTerrorGoatStateChanged -= HandleOnTerrorGoatStateChanged;
        }
        #endregion

        #region Event Handlers
        private void HandleOnTerrorGoatStateChanged(TerrorGoat terrorGoat, bool isActive)
        {
            // Only events whose goat GroupId equals the local Photon player's ID pass, so other
            // players' goats never toggle this texture.
            if(terrorGoat.GroupId != PhotonNetwork.player.ID)
            {
                return;
            }

            textureObject.SetActive(isActive);
        }
        #endregion
    }
}
