using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a player's Facebook picture in the Image of its object: given a picture URL, or a
/// Facebook id whose profile picture URL is asked for. The picture is loaded (and cached) by
/// Helpers.LoadImage; until it arrives the image keeps its sprite.
/// </summary>
[RequireComponent(typeof(Image))]
public class FacebookAvatarImage : MonoBehaviour
{
    private Coroutine loading;

    public void SetFacebookID(string facebookIdOrUrl)
    {
        if (string.IsNullOrEmpty(facebookIdOrUrl) || facebookIdOrUrl == "-1")
        {
            return;
        }

        string url = facebookIdOrUrl.StartsWith("http")
            ? facebookIdOrUrl
            : "https://graph.facebook.com/" + facebookIdOrUrl + "/picture?type=square";

        Image image = GetComponent<Image>();
        if (image == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (loading != null)
        {
            StopCoroutine(loading);
        }
        loading = StartCoroutine(Helpers.LoadImage(image, url));
    }
}
