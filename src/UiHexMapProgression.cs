/*
 * Drives the hex map progression HUD: the own player's field count, the next rival to overtake,
 * and a fill bar showing progress toward that rival's score. OnEnable subscribes to tutorial,
 * dialog, Facebook, world map, camera and rival screen events, and OnDisable removes them. A world
 * data update runs Init, which reads scores and rank from WorldMapController and shows either the
 * map leader state or a rival with its bar. A won conquest runs a timed coroutine that flies
 * effects from the tiles to the HUD, raises the own score and animates the bar. When the rival's
 * score is reached, it knocks the rival away and picks the next one.
 */
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using I2.Loc;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalraRia.UI;

/// <summary>
/// Ui hex map progression script.
/// </summary>
public class UiHexMapProgression : MonoBehaviour 
{
    #region private members

    // Background
    [SerializeField]
    private Image backgroundImage;

    // OwnPlayer
    [SerializeField]
    private GameObject ownPlayerObject;
    [SerializeField]
    private Text ownPlayerText;
    [SerializeField]
    private TextMeshProUGUI ownPlayerLeaderText;
    [SerializeField]
    private GameObject ownPlayerMapLeader;
    [SerializeField]
    private Image ownPlayerImage;
    [SerializeField]
    private Image ownPlayerBackgroundImage;
    [SerializeField]
    private GameObject ownPlayerFieldNameObject;
    [SerializeField]
    private Text ownPlayerFieldCountText;
    [SerializeField]
    private Text ownPlayerFieldCountDescriptionText;
    [SerializeField]
    private Color ownPlayerFieldCountTextNormalColor;
    [SerializeField]
    private Color ownPlayerFieldCountTextHighlightColor;

    // NextPlayer
    [SerializeField]
    private GameObject nextPlayerObject;
    [SerializeField]
    private GameObject nextPlayerAnimationTargetObject;
    [SerializeField]
    private Transform nextPlayerImages;
    [SerializeField]
    private Image nextPlayerImage;
    [SerializeField]
    private Image nextPlayerBackgroundImage;
    [SerializeField]
    private Text nextPlayerText;
    [SerializeField]
    private Text nextPlayerDescriptionText;

    // Progression
    [SerializeField]
    private GameObject progressionFillBarObject;
    [SerializeField]
    private Image progressionFillBarImage;
    [SerializeField]
    private GameObject ProgressionCounter;

    [SerializeField]
    private Text progressionFillBarText;
    [SerializeField]
    private Text progressionFillBarDescriptionText;

    // Images
    [SerializeField]
    private Sprite[] heroBackgroundSprites;
    [SerializeField]
    private Sprite[] heroFaceSprites;
    [SerializeField]
    private Sprite facebookSprite;

    // Fx
    [SerializeField]
    private Transform fxAnimationParentTransform;
    [SerializeField]
    private GameObject fillProgressBarFx;
    [SerializeField]
    private GameObject fullProgressBarFx;
    [SerializeField]
    private GameObject punshFx;
    [SerializeField]
    private GameObject nextPlayerCloudFx;
    [SerializeField]
    private GameObject hexMapToNextPlayerFx;
    [SerializeField]
    private GameObject mapLeader;

    /// <summary>
    /// Kept so a later SetFillBar call can kill a still running fill tween before starting another.
    /// </summary>
    private Tweener progressionFillBarTweener;
    /// <summary>
    /// Captured in Awake so ChangeNextPlayer can put the rival images back after the knock-away
    /// tween has moved them to (800, 40).
    /// </summary>
    private Vector3 nextPlayerImagesSpawnPosition;
    /// <summary>
    /// Start value handed to the DOTween getter; copied from the image's fillAmount just before
    /// each animated fill.
    /// </summary>
    private float progressionFillBarValue;
    /// <summary>
    /// Fraction from 0 to 1 computed by SetFillBar and used as the tween target or applied
    /// directly.
    /// </summary>
    private float progressionFillBarTargetValue;
    
    /// <summary>
    /// Server user id set by Init; OnEnable and the Facebook callback pass it to SetOwnPlayer with
    /// updateHero true, which never reads the name.
    /// </summary>
    private string ownPlayer;
    private int ownPlayerScore;
    private int nextPlayerScore;
    /// <summary>
    /// Own and rival scores at the moment the current rival was chosen; the fill bar measures
    /// progress across this span.
    /// </summary>
    private int ownPlayerScoreStart;
    private int nextPlayerScoreStart;
    /// <summary>
    /// True when the highscore rank is 1 or lower; it hides the rival object in
    /// SetProgressionObjects and SetMapLeader.
    /// </summary>
    private bool isMapLeader;
    #endregion
    #region public functions

    /// <summary>
    /// Raised by SetNextPlayer outside the tutorial, before the empty player id check, so listeners
    /// can receive a rival without an id.
    /// </summary>
    public delegate void OnNextPlayerFoundHandler(PlayerData playerData, int heroId);
    public static event OnNextPlayerFoundHandler OnNextPlayerFound;

    /// <summary>
    /// Raised at the end of ChangeNextPlayer, after the rival images are restored.
    /// </summary>
    public delegate void OnNextPlayerChangedHandler();
    public static event OnNextPlayerChangedHandler OnNextPlayerChanged;

    /// <summary>
    /// Raised by SetMapLeader only when the leader flag is true.
    /// </summary>
    public delegate void OnIsMapLeaderHandler();
    public static event OnIsMapLeaderHandler OnIsMapLeader;

    public void ActionOnFacebookLogin()
    {
        // The call is ignored during the tutorial or while a world map animation is running.
        if (!TutorialController.Instance.IsInTutorial && !WorldMapController.Instance.IsWorldMapAnimationActive)
        {
            FacebookController.Instance.Login();
        }
    }

    #endregion

    #region private functions

    private void Awake()
    {
        // Stored once, before any tween moves the images.
        this.nextPlayerImagesSpawnPosition = this.nextPlayerImages.transform.localPosition;
    }

    private void OnEnable()
    {
        // The bar and own player stay hidden only while a tutorial is active and its step is below
        // 6.
        bool isTutorial = TutorialController.Instance.IsInTutorial && TutorialController.Instance.CurrentTutorialStep < 6;
        SetProgressionObjects(!isTutorial, !isTutorial);

        // These three subscriptions happen at every tutorial step, including step 6, which returns
        // early below.
        TutorialController.OnCurrentTutorialStepChanged += HandleOnCurrentTutorialStepChanged;
        FjordUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;

        SPFacebook.OnUserDataRequestCompleteAction += HandleOnUserDataRequestCompleteAction;

        // init tutorial graphic
        if (TutorialController.Instance.CurrentTutorialStep <= 4)
        {
            // Steps up to 4 get the dimmed grey background; HandleOnCurrentTutorialStepChanged
            // uses grey below step 7 instead.
            this.backgroundImage.color = new Color(0.38431373f, 0.38431373f, 0.38431373f);
        }
        else if (TutorialController.Instance.CurrentTutorialStep == 6)
        {
            this.backgroundImage.color = Color.white;
            // At step 6 none of the world map, tile reward, camera or rival screen handlers are
            // attached.
            return;
        }
        else
        {
            this.backgroundImage.color = Color.white;

            WorldMapController.OnUpdateWorldData += HandleOnUpdateWorldData;
            WorldMapController.OnSetConquerResult += HandleOnSetConquerResult;
            WorldMapController.OnWorldMapAnimationStateChanged += HandleOnWorldMapAnimationStateChanged;
            HexGridBehaviour.OnHexMapTileReward += HandleOnHexMapTileReward;
            HexMapCamera.OnZoomBackToMapAfterNextPlayerFound += HandleOnZoomBackToMapAfterNextPlayerFound;
            GuiRivalScreen.OnNextPlayerMoveFinished += HandleOnNextPlayerMoveFinished;
            
            // On a re-enable after app start, only the avatar and hero background are refreshed
            // (updateHero true), so the name and score texts keep their values.
            if (!MainUIController.Instance.IsAfterAppStart())
            {
                SetOwnPlayer(this.ownPlayer, FacebookController.Instance != null && FacebookController.Instance.IsLoggedInFacebook(), true);
         
                if (MainUIController.Instance.CurrentGameScreen == GameScreen.Map &&
                    MainUIController.Instance.PreviousGameScreen == GameScreen.Options)
                {
                    // Coming back from the options screen, the localized description strings are
                    // read again for the current scores.
                    SetOwnPlayerLoca();
                    SetFillBarLoca(this.nextPlayerScore - this.ownPlayerScore);
                }
            }
        }
        
    }
    

    private void OnDisable()
    {
        // Removes every handler OnEnable can add; removing one that was never added does nothing
        // for a C# event.
        SPFacebook.OnUserDataRequestCompleteAction -= HandleOnUserDataRequestCompleteAction;
        
        WorldMapController.OnUpdateWorldData -= HandleOnUpdateWorldData;
        WorldMapController.OnSetConquerResult -= HandleOnSetConquerResult;
        WorldMapController.OnWorldMapAnimationStateChanged -= HandleOnWorldMapAnimationStateChanged;
        HexGridBehaviour.OnHexMapTileReward -= HandleOnHexMapTileReward;
        TutorialController.OnCurrentTutorialStepChanged -= HandleOnCurrentTutorialStepChanged;
        HexMapCamera.OnZoomBackToMapAfterNextPlayerFound -= HandleOnZoomBackToMapAfterNextPlayerFound;
        FjordUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        GuiRivalScreen.OnNextPlayerMoveFinished -= HandleOnNextPlayerMoveFinished;
    }

    private void HandleOnUserDataRequestCompleteAction(FB_Result result)
    {
        // Once user data arrives, the own player image and hero background are refreshed without
        // touching the name texts.
        SetOwnPlayer(this.ownPlayer, FacebookController.Instance != null && FacebookController.Instance.IsLoggedInFacebook(), true);
    }

    private void HandleOnUpdateWorldData()
    {
        this.Init();
    }

    private void HandleOnSetConquerResult(List<HexMapTile> conqueredHexMapTiles, bool playerIsWinner)
    {
        // Lost conquests play no progression animation.
        if (playerIsWinner)
        {
            StartCoroutine(this.StartConquerAnimation(conqueredHexMapTiles));
        }
    }

    private void HandleOnHexMapTileReward(Vector3 hexMapTilePosition)
    {
        StartCoroutine(this.StartHexMapToRubyAnimation(hexMapTilePosition));
    }

    private void HandleOnWorldMapAnimationStateChanged(bool isActive)
    {
        // The own player button only reacts when no world map animation is running and the user is
        // not logged in, matching ActionOnFacebookLogin's guard.
        this.ownPlayerObject.GetComponent<Button>().enabled = !isActive && !FacebookController.Instance.IsLoggedInFacebook();
    }

    private void HandleOnCurrentTutorialStepChanged(int currentTutorialStep)
    {
        // Step 7 and later show a white background; earlier steps show the dimmed grey.
        if (currentTutorialStep >= 7)
        {
            this.backgroundImage.color = Color.white;
        }
        else
        {
            this.backgroundImage.color = new Color(0.38431373f, 0.38431373f, 0.38431373f);
        }
    }

    private void HandleOnZoomBackToMapAfterNextPlayerFound()
    {
        StartCoroutine(this.StartNextPlayerAnimation(0.0f));
    }

    private void OnTutorialDialogClosed(int dialogIndex)
    {
        switch (dialogIndex)
        {
            // Only dialog index 163 is handled: it sets up the scripted tutorial rival and reveals
            // it after one second.
            case 163:
                {
                    this.TutorialInit();
                    StartCoroutine(this.StartNextPlayerAnimation(1.0f));

                    break;
                }
        }
    }

    private void HandleOnNextPlayerMoveFinished()
    {
        // The rival is revealed at once, and its name texts are shown again after the knock-away
        // had hidden them.
        StartCoroutine(this.ChangeNextPlayer());
        ActivateNextPlayerTexts(true);
    }

    private IEnumerator StartHexMapToRubyAnimation(Vector3 hexMapTilePosition)
    {
        // Short delay before the reward effect starts its flight from the tile.
        yield return new WaitForSeconds(0.5f);

        // If the pool returns null, or no object is tagged UiRuby, the effect is skipped.
        GameObject hexMapTileRubyRewardFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HexMapToRubyBarFx);
        if (hexMapTileRubyRewardFx != null)
        {
            Vector3 startPosition = this.GetScreenFromHexMapPosition(hexMapTilePosition);

            GameObject rubiUi = GameObject.FindGameObjectWithTag("UiRuby");
            if (rubiUi != null)
            {
                Vector3 endPosition = rubiUi.transform.position;
                endPosition.z = 0.0f;

                this.SetCurrentFx(hexMapTileRubyRewardFx, startPosition);

                // The scale of 5 must come after SetCurrentFx, which resets the scale to one.
                hexMapTileRubyRewardFx.transform.localScale = Vector3.one * 5;
                hexMapTileRubyRewardFx.GetComponent<HexMapToUiConquerFx>().Init(
                      startPosition, endPosition, 1.0f, HexMapToUiConquerFx.PathTargetType.Ruby);
            }
        }
    }

    private IEnumerator StartNextPlayerAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The step is checked after the delay, so a step change during the wait can skip the
        // reveal.
        if (TutorialController.Instance.CurrentTutorialStep <= 6)
        {
            StartCoroutine(this.ChangeNextPlayer());
            ActivateNextPlayerTexts(true);
        }
    }

    /// <summary>
    /// With tiles, the sequence runs 2 + 0.5 + 1 + 0.25 + 0.25 seconds and then 2 more seconds,
    /// about 6 seconds without a level-up and about 7.3 seconds with one. An empty list ends the
    /// coroutine right after the first wait.
    /// </summary>
    private IEnumerator StartConquerAnimation(List<HexMapTile> conqueredHexMapTiles)
    {
        yield return new WaitForSeconds(2.0f);

        // play sounds
        if (conqueredHexMapTiles.Count > 0)
        {
            AudioLocator.GetAudio().PlaySound(SoundId.EnergyGain);
        }
        else
        {
            yield break;
        }

        // activate fire fx on own player
        for (int i = 0; i < conqueredHexMapTiles.Count; i++)
        {
            // One start effect is placed at each conquered tile's position on screen.
            GameObject ownPlayerStartFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HexMapToNextPlayerStartFx);
            if (ownPlayerStartFx != null)
            {
                this.SetCurrentFx(ownPlayerStartFx, this.GetScreenFromHexMapPosition(conqueredHexMapTiles[i].transform.position));
            }
        }

        yield return new WaitForSeconds(0.5f);

        // activate fx from conquered tiles to own player
        for (int i = 0; i < conqueredHexMapTiles.Count; i++)
        {
            GameObject ownPlayerEnergyFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HexMapToOwnPlayerEnergyFx);
            if (ownPlayerEnergyFx != null)
            {
                Vector3 startPosition = this.GetScreenFromHexMapPosition(conqueredHexMapTiles[i].transform.position);
                Vector3 endPosition = this.ownPlayerFieldNameObject.transform.position;
                endPosition.z = 0.0f;
                Vector3 secondEndPosition = this.progressionFillBarImage.transform.position;
                secondEndPosition.z = 0.0f;
                // Two-leg flight: the first leg runs from the tile to the own player's name. The
                // second starts at the name's x and the bar's y, then runs along the bar to its
                // position.
                Vector3 secondStartPostion = new Vector3(endPosition.x, secondEndPosition.y, 0.0f);

                this.SetCurrentFx(ownPlayerEnergyFx, startPosition);
                ownPlayerEnergyFx.GetComponent<HexMapToUiConquerFx>().Init(
                    startPosition, endPosition, secondStartPostion, secondEndPosition, 1.0f, 0.5f, 0.4f);
            }
        }

        yield return new WaitForSeconds(1.0f);

        // For example, a score of 5 plus 3 conquered tiles gives 8.
        int newOwnPlayerScore = this.ownPlayerScore + conqueredHexMapTiles.Count;

        // own fx finish animation
        GameObject ownPlayerFinishFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HexMapToOwnPlayerFinishFx);
        if (ownPlayerFinishFx != null)
        {
            this.SetCurrentFx(ownPlayerFinishFx, this.ownPlayerFieldCountText.transform.position);
        }

        // update text(s)
        this.ownPlayerFieldCountText.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.0f), 0.5f, 10, 1.0f);
        // The colour flashes to highlight for 0.25 s, and the new number appears as it fades back
        // to normal.
        this.ownPlayerFieldCountText.DOColor(this.ownPlayerFieldCountTextHighlightColor, 0.25f);
        yield return new WaitForSeconds(0.25f);
        this.ownPlayerFieldCountText.DOColor(this.ownPlayerFieldCountTextNormalColor, 0.25f);
        this.ownPlayerFieldCountText.text = newOwnPlayerScore.ToString();
        yield return new WaitForSeconds(0.25f);

        // The field is updated only now, so SetOwnPlayerLoca and SetFillBar both see the new
        // score.
        this.ownPlayerScore = newOwnPlayerScore;
        this.SetOwnPlayerLoca();

        // update fill bar
        this.SetFillBar(this.ownPlayerScore, this.nextPlayerScore, true);
        // With a rival score of 8 and an own score of 8, the difference is 0, so the rival is
        // overtaken.
        bool getNextPlayer = this.nextPlayerScore - this.ownPlayerScore <= 0;

        // stop here when during this turn the player will not change
        if (getNextPlayer)
        {
            // Signals the camera that the enemy animation has begun.
            HexMapCamera.Instance.IsShowEnemyAnimationInProgress = true;

            yield return new WaitForSeconds(0.5f);

            // next player animation before he got forgotten
            this.fullProgressBarFx.SetActive(true);
            this.progressionFillBarImage.transform.DOPunchScale(new Vector3(-0.5f, 0.0f, 0.0f), 0.5f, 10, 1.0f);

            yield return new WaitForSeconds(0.1f);

            AudioLocator.GetAudio().PlaySound(SoundId.HitSkull);
            this.punshFx.SetActive(true);

            // The rival images spin three full turns (-1080 degrees) while flying off to the
            // right; the name texts are hidden meanwhile.
            this.nextPlayerImages.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, -1080.0f), 0.7f, RotateMode.Fast);
            this.nextPlayerImages.transform.DOLocalMove(new Vector3(800.0f, 40.0f, 0.0f), 0.7f);

            ActivateNextPlayerTexts(false);

            yield return new WaitForSeconds(0.7f);

            // activate next player
            this.SetProgressionFillBarAmount(0.0f);

            // Up to tutorial step 7 no new rival is fetched here; the bar stays empty.
            if (TutorialController.Instance.CurrentTutorialStep > 7)
            {
                this.UpdateNextPlayer();
                // UpdateNextPlayer has already reset both start scores to the current ones, so
                // this redraws the bar at 0 for the new span.
                this.SetFillBar(this.ownPlayerScore, this.nextPlayerScore, false);
            }

            yield return new WaitForSeconds(2.0f);
        }
        else
        {
            yield return new WaitForSeconds(2.0f);
            // Only this branch clears the world map animation flag here.
            WorldMapController.Instance.IsWorldMapAnimationActive = false;
        }

        // Both outcomes report the end of the progression animation with false; Init reports with
        // true.
        WorldMapController.Instance.FinishHexMapProgressionAnimation(false);
    }

    private Vector3 GetScreenFromHexMapPosition(Vector3 hexMapPosition)
    {
        // The cameras are found by tag on every call.
        Camera hexMapCamera = GameObject.FindGameObjectWithTag("HexMapCamera").GetComponent<Camera>();
        Camera guiCamera = GameObject.FindGameObjectWithTag("GuiCamera").GetComponent<Camera>();

        // The hex map camera's world position goes to screen pixels, then into the GUI camera's
        // world space; z is flattened to 0 for the UI plane.
        Vector3 screenPoint = hexMapCamera.WorldToScreenPoint(hexMapPosition);
        screenPoint = guiCamera.ScreenToWorldPoint(screenPoint);
        screenPoint.z = 0.0f;

        return screenPoint;
    }

    private void SetCurrentFx(GameObject currentFx, Vector3 position)
    {
        // Activates a pooled effect under the effect parent at the position with unit scale;
        // callers that need another scale set it afterwards.
        currentFx.SetActive(true);
        currentFx.transform.SetParent(this.fxAnimationParentTransform);
        currentFx.transform.position = position;
        currentFx.transform.localScale = Vector3.one;
    }

    private void Init()
    {
        // setup ownPlayer
        this.ownPlayer = GameState.Instance.UserIdFromServer;

        int currentHighscoreRank = WorldMapController.Instance.GetCurrentHighscoreRank();

        this.ownPlayerScore = WorldMapController.Instance.GetOwnPlayerScore();
        this.ownPlayerScoreStart = this.ownPlayerScore;

        // Rank 1 or lower counts as map leader; the rival, counter and bar fill are switched by
        // SetMapLeader.
        this.isMapLeader = currentHighscoreRank <= 1;

        this.SetProgressionObjects(true, true);

      bool isLoggedInFacebook = FacebookController.Instance.IsLoggedInFacebook();
        this.SetMapLeader(this.isMapLeader);

        if (this.isMapLeader)
        {
            // The leader path returns here, so no rival is fetched, no bar is set, and the rival
            // texts are never hidden.
            this.SetOwnPlayer(Player.Instance.PlayerName, isLoggedInFacebook, false);
            WorldMapController.Instance.FinishHexMapProgressionAnimation(true);
            return;
        }
        else
        {
            // set ownPlayer
            this.SetOwnPlayer(Player.Instance.PlayerName, isLoggedInFacebook, false);

            // findNextplayer
            StartCoroutine(this.SetNextPlayer(false, isLoggedInFacebook));
            this.nextPlayerScoreStart = this.nextPlayerScore;

            // setFillbar
            this.SetFillBar(this.ownPlayerScore, this.nextPlayerScore, false);
        }

        if (MainUIController.Instance.IsAfterAppStart())
        {
            // Right after app start the rival's name texts stay hidden until a reveal turns them
            // on.
            ActivateNextPlayerTexts(false);
        }

        WorldMapController.Instance.FinishHexMapProgressionAnimation(true);
    }

    private void TutorialInit()
    {
        this.SetProgressionObjects(true, true);

        // Scripted tutorial scores: own 1, rival 2, so exactly one field remains.
        this.ownPlayerScore = 1;
        this.ownPlayerScoreStart = 1;

        this.SetOwnPlayer(Player.Instance.PlayerName, false, false);

        this.nextPlayerText.text = "Badboy";
        this.nextPlayerBackgroundImage.sprite = this.heroBackgroundSprites[2];
        this.nextPlayerImage.sprite = this.heroFaceSprites[2];
        // The rival images are shrunk almost to nothing; ChangeNextPlayer later pops them back to
        // full size.
        this.nextPlayerImages.transform.localScale = Vector3.one * 0.001f;

        this.nextPlayerScore = 2;

        this.SetProgressionFillBarAmount(0.0f);
        this.progressionFillBarText.text = "1";
        this.progressionFillBarDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.OneFieldToLevelUp");
    }

    private void SetOwnPlayer(string ownPlayerName, bool isLoggedInFacebook, bool updateHero)
    {
        // updateHero false writes the trimmed names (12 characters), the score and the count
        // description; true only refreshes the images below.
        if (!updateHero)
        {
            this.ownPlayerText.text = GuiHelpers.TrimPlayerName(ownPlayerName, 12);
            this.ownPlayerLeaderText.text = GuiHelpers.TrimPlayerName(ownPlayerName, 12);
            this.ownPlayerFieldCountText.text = this.ownPlayerScore.ToString();
            this.SetOwnPlayerLoca();
        }

        // The Facebook sprite replaces the portrait only when not logged in; when logged in, the
        // current image is kept.
        if (!isLoggedInFacebook)
        {
            this.ownPlayerImage.sprite = this.facebookSprite;
        }

        if (Player.Instance.CurrentNation.GetCurrentHero() != null)
        {
            // The background index is the hero Id minus 100, so Id 102 selects index 2.
            this.ownPlayerBackgroundImage.sprite = this.heroBackgroundSprites[Player.Instance.CurrentNation.GetCurrentHero().Id - 100];
        }
    }

    private IEnumerator SetNextPlayer(bool withAnimation, bool isLoggedInFacebook)
    {
        // Rival data and hero id are taken from WorldMapController; the hero id indexes both
        // sprite arrays directly.
        PlayerData nextPlayer = WorldMapController.Instance.CalcNextPlayer();
        int heroId = WorldMapController.Instance.GetNextPlayerHero(true);

        if (!TutorialController.Instance.IsInTutorial && OnNextPlayerFound != null)
        {
            OnNextPlayerFound(nextPlayer, heroId);
        }

        // With no rival id, the bar is hidden while the own player stays visible, and the
        // coroutine ends.
        if (string.IsNullOrEmpty(nextPlayer.PlayerID))
        {
            SetProgressionObjects(false, true);
            yield break;
        }

        string nextPlayerName = nextPlayer.PlayerName;
        this.nextPlayerScore = WorldMapController.Instance.GetNextPlayerScore();

        // In the tutorial, an animated call starts the reveal and waits 0.5 s before filling in
        // the new rival's data.
        if (withAnimation && TutorialController.Instance.IsInTutorial)
        {
            StartCoroutine(this.ChangeNextPlayer());
            yield return new WaitForSeconds(0.5f);
        }

        // The rival images are shrunk until ChangeNextPlayer restores full scale.
        this.nextPlayerImages.transform.localScale = Vector3.one * 0.001f;

        this.nextPlayerText.text = GuiHelpers.TrimPlayerName(nextPlayerName, 12);
        this.nextPlayerBackgroundImage.sprite = this.heroBackgroundSprites[heroId];
        // A non-empty avatar value other than "-1" is passed to FacebookAvatarImage; otherwise the
        // hero face sprite is used.
        if (!string.IsNullOrEmpty(nextPlayer.AvatarUrl) && nextPlayer.AvatarUrl != "-1")
        {
               this.nextPlayerImage.GetComponent<FacebookAvatarImage>().SetFacebookID(nextPlayer.AvatarUrl);
        }
        else
        {
            this.nextPlayerImage.sprite = this.heroFaceSprites[heroId];
        }
    }

    private IEnumerator ChangeNextPlayer()
    {
        // Cloud effect and cheer sound cover the swap; after 0.2 s the images return to their
        // spawn position at full scale.
        this.nextPlayerCloudFx.SetActive(true);

        AudioLocator.GetAudio().PlaySound(SoundId.VikingCheer01);

        yield return new WaitForSeconds(0.2f);
        this.nextPlayerImages.transform.localPosition = this.nextPlayerImagesSpawnPosition;
        this.nextPlayerImages.transform.localScale = Vector3.one;
        this.nextPlayerObject.transform.localScale = Vector3.one;
        // Turns off the tile-to-rival effect.
        this.hexMapToNextPlayerFx.SetActive(false);

        if (OnNextPlayerChanged != null)
        {
            OnNextPlayerChanged();
        }
    }

    /// <summary>
    /// Updates the next player when enemy got forgotten
    /// </summary>
    private void UpdateNextPlayer()
    {
        // The rank is read again after a level-up, since overtaking the rival may make the player
        // leader.
        int currentHighscoreRank = WorldMapController.Instance.GetCurrentHighscoreRank();
        this.isMapLeader = currentHighscoreRank <= 1;

        this.SetMapLeader(this.isMapLeader);

        if (this.isMapLeader)
        {
            // SetProgressionObjects reads isMapLeader, so the rival object stays hidden here.
            this.SetProgressionObjects(true, true);
        }
        else
        {
            // nextPlayerScore is assigned before the coroutine's first yield, so the start values
            // copied next already use the new rival's score.
            StartCoroutine(this.SetNextPlayer(true, FacebookController.Instance.IsLoggedInFacebook()));
            this.ownPlayerScoreStart = this.ownPlayerScore;
            this.nextPlayerScoreStart = this.nextPlayerScore;
        }
    }

    private void SetProgressionObjects(bool activate, bool activateOwnPlayer)
    {
        // Rival visibility follows isMapLeader, not the parameters.
        this.nextPlayerObject.SetActive(!this.isMapLeader);
        this.progressionFillBarObject.SetActive(activate);
        this.ownPlayerObject.SetActive(activateOwnPlayer);
    }

    private void SetFillBar(int ownScore, int nextScore, bool animateProgressBar)
    {
        // The text shows the fields still missing. For example, 10 minus 7 shows 3; SetFillBarLoca
        // overwrites values below 1 with "1".
        int targetFields = nextScore - ownScore;
        this.progressionFillBarText.text = targetFields.ToString();
        this.SetFillBarLoca(targetFields);

        // Stops a running fill tween so two tweens never drive the image at once.
        if (this.progressionFillBarTweener != null)
        {
            this.progressionFillBarTweener.Kill();
        }
        
        // Example: start scores 4 and 10 with own score 7 give (7 - 4) / 6 = 0.5. A zero span
        // gives 0, which avoids dividing by zero.
        int diffScoreStart = this.nextPlayerScoreStart - this.ownPlayerScoreStart;

        if (diffScoreStart == 0)
        {
            this.progressionFillBarTargetValue = 0.0f;
        }
        else
        {
            this.progressionFillBarTargetValue = Mathf.Clamp((float)(ownScore - this.ownPlayerScoreStart) / (float)(diffScoreStart), 0.0f, 1.0f);
        }

        // Tutorial steps 6 and 7 always animate from empty to full.
        if (TutorialController.Instance.CurrentTutorialStep == 6 || TutorialController.Instance.CurrentTutorialStep == 7)
        {
            this.progressionFillBarTargetValue = 1.0f;
            this.progressionFillBarImage.fillAmount = 0.0f;
        }

        // animate progression fillbar
        if (animateProgressBar)
        {
            // The spark effect is placed at the current fill before the tween moves it.
            this.SetProgressionFillBarFxPosition(Mathf.Clamp(this.progressionFillBarImage.fillAmount, 0.0f, 1.0f));
            this.fillProgressBarFx.SetActive(true);

            AudioLocator.GetAudio().PlaySound(SoundId.HeroTeleporterDisappear);

            
            this.progressionFillBarValue = this.progressionFillBarImage.fillAmount;
            // Tweens for 0.5 s with InOutSine from the current fill to the target. Each step goes
            // through SetProgressionFillBarAmount, so the effect follows the fill edge; on
            // completion the effect is turned off.
            this.progressionFillBarTweener = DOTween.To(() => this.progressionFillBarValue,
                this.SetProgressionFillBarAmount,
                this.progressionFillBarTargetValue,
                0.5f)
                .SetEase(Ease.InOutSine)
                .OnComplete(this.StopProgressionFillBar);
            
        }
        else
        {
            this.SetProgressionFillBarAmount(this.progressionFillBarTargetValue);
        }
    }

    private void SetProgressionFillBarAmount(float value)
    {
        this.progressionFillBarImage.fillAmount = value;

        // The effect is moved only while it is active, that is during an animated fill.
        if (this.fillProgressBarFx.activeSelf)
        {
            this.SetProgressionFillBarFxPosition(value);
        }
    }

    private void SetProgressionFillBarFxPosition(float fillAmount)
    {
        Vector2 anchoredPosition = fillProgressBarFx.GetComponent<RectTransform>().anchoredPosition;
        // Maps the fill amount onto the 167 unit bar: 0.5 puts the effect at x = 83.5.
        anchoredPosition.x = 167.0f * fillAmount; // as bar is 167 wide
        fillProgressBarFx.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
    }

    private void StopProgressionFillBar()
    {
        this.fillProgressBarFx.SetActive(false);
    }

    private void SetBackgroundImage(float targetAlpha)
    {
        // Only the alpha changes; the RGB of the current tutorial tint is kept.
        Color targetColor = this.backgroundImage.color;
        targetColor.a = targetAlpha;

        this.backgroundImage.color = targetColor;
    }

    private void SetOwnPlayerLoca()
    {
        // Exactly 1 uses the singular string; every other value, 0 included, uses the plural.
        if (this.ownPlayerScore == 1)
        {
            this.ownPlayerFieldCountDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.OneFieldPossession");
        }
        else
        {
            this.ownPlayerFieldCountDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.MoreFieldsPossession");
        }
    }

    private void SetFillBarLoca(int targetFields)
    {
        // Zero or negative remaining fields show "1" with the singular string. For example, -2
        // shows "1".
        if (targetFields < 1)
        {
            this.progressionFillBarText.text = "1";
            this.progressionFillBarDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.OneFieldToLevelUp");
        }
        else if (targetFields == 1)
        {
            this.progressionFillBarDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.OneFieldToLevelUp");
        }
        else
        {
            this.progressionFillBarDescriptionText.text = ScriptLocalization.Get("HexMap.Progression.MoreFieldsToLevelUp");
        }
    }

    private void ActivateNextPlayerTexts(bool activate)
    {
        this.nextPlayerDescriptionText.gameObject.SetActive(activate);
        this.nextPlayerText.gameObject.SetActive(activate);
    }

    /// <summary>
    /// Sets the map leader.
    /// </summary>
    /// <param name="isLeader">If set to <c>true</c> is leader.</param>
    private void SetMapLeader(bool isLeader)
    {
        // Every call resets the bar fill to 0 and swaps the leader marks for the name text,
        // counter and rival, whether or not the player is leader.
        if (OnIsMapLeader != null && isLeader)
        {
            OnIsMapLeader();
        }

        this.mapLeader.SetActive(isLeader);
        this.ownPlayerMapLeader.SetActive(isLeader);
        this.ownPlayerText.gameObject.SetActive(!isLeader);

        this.SetProgressionFillBarAmount(0.0f);

        this.ProgressionCounter.SetActive(!isLeader);
        this.nextPlayerObject.SetActive(!isLeader);
    }
    
    #endregion
}
