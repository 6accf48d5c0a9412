/*
 * Shows one player's row on the leaderboard: name with rank prefix, score, optional kills/deaths,
 * ready marker, avatar and colors. The first SetLeaderboardItemData overload must run first when
 * an item is created, because it fixes Id, IsBotPlayer and IsOwnPlayer from the PhotonPlayer. The
 * string overload reuses those fields on every later score update to recompute the rank. Both
 * overloads end in UpdateNameText, which writes the rank text and reapplies playerColor.
 * LeaderboardUI calls SetPlace after sorting, so the shown place replaces the rank computed here.
 */
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Valkyrie.VPaint;

public class LeaderboardItemData : MonoBehaviour
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Text rankText;
    [SerializeField]
    private Text killsText;
    [SerializeField]
    private Text deathsText;
    [SerializeField]
    private Text scoreAttachmentText;
    [SerializeField]
    private Image readyImage;
    [SerializeField]
    private Animator animator;

    public string Id;         // photon userId
    public string Name;       // photon name
    public int Score;
    public bool IsBotPlayer;
    public bool IsOwnPlayer;
    public string AvatarURL;
    public Image AvatarImage;

    /// <summary>
    /// A value of -1 means no rank is known; UpdateNameText then shows "-." instead of a number.
    /// </summary>
    private int currentPlace = -1;
    private Color playerColor;
    /// <summary>
    /// Set once an avatar is assigned, from a URL or a hero icon, so later updates do not load it
    /// again.
    /// </summary>
    private bool isAvatarSet = false;
    private bool animationTriggered = false;

    /// <summary>
    /// Called by LeaderboardUI with the 1-based sorted position, replacing the rank from
    /// CalcCurrentPlayerRank.
    /// </summary>
    public void SetPlace(int i)
    {
        this.currentPlace = i;
        UpdateNameText(this.Name);
    }

    public void SetLeaderboardItemData(PhotonPlayer player, PlayerScore score, Color color, string avatarURL = "")
    {
        this.IsOwnPlayer = (player.userId == PhotonNetwork.player.userId);
        // A null userId marks a bot, so bots are keyed by player name instead (for example Id =
        // "BotA").
        this.IsBotPlayer = (player.userId == null);
        this.Id = this.IsBotPlayer ? player.name : player.userId;
        this.AvatarURL = avatarURL;

        // set current rank and color
        this.currentPlace = LeaderboardController.Instance.CalcCurrentPlayerRank(this.Id, this.IsBotPlayer);
        this.playerColor = color;

        nameText.color = this.playerColor;
        scoreText.color = this.playerColor;

        if (this.readyImage != null)
        {
            this.readyImage.enabled = (score.Status == 1);
        }

        // The URL download runs as a coroutine, and isAvatarSet is raised at once so repeated
        // calls do not start a second load.
        if (this.AvatarImage != null && this.isAvatarSet == false && !String.IsNullOrEmpty(avatarURL))
        {
            StartCoroutine(Helpers.LoadImage(this.AvatarImage, avatarURL));
            this.isAvatarSet = true;
        }

        // Hands off to the shared update path with the name and the color already stored.
        SetLeaderboardItemData(player.name, score, this.playerColor);
    }

    public void SetLeaderboardItemData(string name, PlayerScore score, Color color)
    {
        // Without a URL avatar, the icon comes from the hero of the swarm group whose id matches
        // score.SwarmGroupID.
        if (this.AvatarImage != null && this.isAvatarSet == false)
        {
            foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
            {
                if (swarmGroup.GetGroupId() == score.SwarmGroupID && swarmGroup.GetHero() != null)
                {
                    // Only hero ids 100, 101 and 102 have icons here; any other id leaves
                    // isAvatarSet false, so the lookup is retried on the next update.
                    if (swarmGroup.HeroId == 102)
                    {
                        AvatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Bjoern_small");
                        isAvatarSet = true;
                    }
                    if (swarmGroup.HeroId == 101)
                    {
                        AvatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Mjoelnar_small");
                        isAvatarSet = true;
                    }
                    if (swarmGroup.HeroId == 100)
                    {
                        AvatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Nurgim_small");
                        isAvatarSet = true;
                    }
                }
            }
        }

        this.Name = name;
        this.Score = score.Score;

        // Callers pass transparent black when no swarm group was found, and the alpha test keeps
        // the previous color in that case.
        if (color.a > 0.5f)
        {
            this.playerColor = color;
        }

        currentPlace = LeaderboardController.Instance.CalcCurrentPlayerRank(Id, IsBotPlayer);

        scoreText.text = score.Score.ToString();
        if (this.readyImage != null)
        {
            this.readyImage.enabled = (score.Status == 1);
        }

        if (killsText != null)
            killsText.text = score.Kills.ToString();
        if (deathsText != null)
            deathsText.text = score.Deaths.ToString();


        // Only the first-placed row and the local player's row get the player color with a darker
        // outline.
        if (this.currentPlace == 1 || this.IsOwnPlayer)
        {
            nameText.color = this.playerColor;
            scoreText.color = this.playerColor;

            if (this.playerColor != Color.white)
            {
                Color darkClanColor = this.playerColor;
                HSBColor darkHSVColor = new HSBColor(darkClanColor);
                // Darkens by lowering HSB brightness by 0.5; for example, brightness 0.9 becomes
                // 0.4.
                darkHSVColor.b = darkHSVColor.b - 0.5f;
                darkClanColor = darkHSVColor.ToColor();

                nameText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;
                scoreText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;

                if (rankText != null)
                    rankText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;
                if (killsText != null)
                    killsText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;
                if (deathsText != null)
                    deathsText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;

                if (scoreAttachmentText != null)
                    scoreAttachmentText.gameObject.GetComponent<Outline>().effectColor = darkClanColor;
            }
        }
        else
        {
            // UpdateNameText runs at the end of this method and sets both texts to playerColor
            // again, replacing this white.
            nameText.color = new Color(1f, 1f, 1f, 1f);
            scoreText.color = new Color(1f, 1f, 1f, 1f);
        }

        UpdateNameText(this.Name);
        // This trigger fires on every update for the local player, while the one in UpdateNameText
        // fires only once per item.
        if (this.Id == PhotonNetwork.player.userId && animator != null)
        {
            animator.SetTrigger("StartRanking");
        }
    }

    /// <summary>
    /// Builds the rank display either as a prefix in nameText or in rankText, depending on whether
    /// rankText is assigned.
    /// </summary>
    void UpdateNameText(string name)
    {
        // used to start animation for rank change when scoreboard changed
        if (!IsBotPlayer && Id == PhotonNetwork.player.userId && animator != null && !animationTriggered)
        {
            animator.SetTrigger("StartRanking");
            animationTriggered = true;
        }

        if (scoreAttachmentText != null)
        {
            scoreAttachmentText.text = "";
        }

        if (currentPlace == -1)
        {
            if (rankText == null)
                nameText.text = "-. " + name;
            else
            {
                rankText.text = "-.";
                nameText.text = name;
            }
        }
        else
        {
            if (rankText == null)
                nameText.text = currentPlace + ". " + name;
            else
            {
                rankText.text = currentPlace + ".";
                nameText.text = name;
            }
        }

        if (rankText != null)
            rankText.color = this.playerColor;
        if (killsText != null)
            killsText.color = this.playerColor;
        if (deathsText != null)
            deathsText.color = this.playerColor;
        if (scoreAttachmentText != null)
            scoreAttachmentText.color = this.playerColor;

        scoreText.color = this.playerColor;
        nameText.color = this.playerColor;
    }
}
