/*
 * Runs two kill banners on one animated object. InitKilledBy shows the killer's name, triggers a
 * tooltip, fades in a fire effect on the kill image's material and loads the killer's avatar onto
 * the tongue image's material. InitKilledPlayer shows the victim's name and hides the object 2.2
 * seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SetKilledByName : MonoBehaviour 
{
    [SerializeField]
    Text textKilledPlayerName;
    [SerializeField]
    Text textKilledByName;
    [SerializeField]
    Image imageTounge;
    [SerializeField]
    Image killFireImage;
    [SerializeField]
    GameObject IconHint;

    Animator animator;
    PhotonPlayer killedByPlayer;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void InitKilledBy(PhotonPlayer killedBy)
    {
        killedByPlayer = killedBy;
        // The hint icon must carry a ToolTip component, or GetComponent returns null here.
        IconHint.GetComponent<ToolTip>().TriggerTooltip();
        PlayKilledByAnimation();
    }    

    public void InitKilledPlayer(string playerName)
    {
        // Any pending hide is cancelled first, so a repeated call restarts the 2.2-second timer
        // rather than hiding early.
        CancelInvoke("Deaktivate");
        textKilledPlayerName.text = playerName;
        if(animator != null)
        {
            animator.SetTrigger("StartWin");
        }
        Invoke("Deaktivate", 2.2f);
    }

    void PlayKilledByAnimation()
    {
        if(animator != null)
        {
            animator.SetTrigger("StartLose");
        }

        textKilledByName.text = killedByPlayer.name;
        Material killFireMaterial = killFireImage.material;
        // Both shader sliders are reset to their start values so each play begins from zero
        // opacity and movement -1.2.
        killFireMaterial.SetFloat("_Fire_Opacity_Slider", 0f);
        killFireMaterial.SetFloat("_Fire_Movement_Slider", -1.2f);
        // Opacity tweens from 0 to 1 over one second after a 1.5-second delay.
        DOTween.To(() =>
            {
                return killFireMaterial.GetFloat("_Fire_Opacity_Slider");
            },
            x =>
            {
                killFireMaterial.SetFloat("_Fire_Opacity_Slider", x);
            }, 
            1f, 1f).SetDelay(1.5f);
        
        // Movement starts half a second after the opacity tween, going from -1.2 to 1 over one
        // second.
        DOTween.To(() =>
            {
                return killFireMaterial.GetFloat("_Fire_Movement_Slider");
            }, 
            x =>
            {
                killFireMaterial.SetFloat("_Fire_Movement_Slider", x);
            }, 
            1f, 1f).SetDelay(2f);

        // Without a tongue image or its material, the avatar load is skipped and only the fire
        // effect plays.
        if (imageTounge == null || imageTounge.material == null)
            return;
        
        var url = "";
        object _url;
        // If the killer has no "url" property, url keeps its initial value; a stored value must be
        // a string for the cast.
        killedByPlayer.customProperties.TryGetValue("url", out _url);
        if (_url != null)
            url = (string) _url;

        StartCoroutine(Helpers.LoadTexture(imageTounge.material, "_AvatarTexture", url));
    }

    void Deaktivate()
    {
        this.gameObject.SetActive(false);
    }
   
}
