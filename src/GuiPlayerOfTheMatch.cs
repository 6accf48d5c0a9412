/*
 * Shows the player-of-the-match banner after a battle. A cancelled game hides the banner button
 * and stops there. Otherwise it shows the player's name, loads the avatar from the "url" custom
 * property, slides the frame in and slides it out again after three seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiPlayerOfTheMatch : MonoBehaviour {

    [SerializeField] private Text TextPlayerName;
    [SerializeField] private Image ImagePlayerAvatar;
    [SerializeField] private GameObject goButtonPlayerOfTheMatch;


    private void OnEnable(){
        var battleResult = GameController.Instance.GameCanceled;
        goButtonPlayerOfTheMatch.SetActive(!battleResult);

        if(battleResult){
            return;
        }
        PhotonPlayer player = GameController.Instance.PlayerOfTheMatch;
        if(player == null){
            return;
        }
        TextPlayerName.text = player.name;

        string urlToImage = string.Empty;
        object imageUrl;
        // A missing "url" property leaves the empty string, which is still passed to LoadImage.
        player.customProperties.TryGetValue("url", out imageUrl);
        if (imageUrl != null)
        {
            urlToImage = (string)imageUrl;
        }

        StartCoroutine(Helpers.LoadImage(ImagePlayerAvatar, urlToImage));

        UITweenFrame frame = GetComponent<UITweenFrame>();
        if (frame != null)
        {
            frame.ActionMoveInOut();
            Invoke("HidePlayerOfTheMatch", 3.0f);
        }
    }

    private void HidePlayerOfTheMatch()
    {
        UITweenFrame frame = GetComponent<UITweenFrame>();
        // Moves the frame only if it is still visible, so a frame already moved out is not toggled
        // back in.
        if((frame != null) && (frame.IsVisible)){
            frame.ActionMoveInOut();
        }
    }
}
