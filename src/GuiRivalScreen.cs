/*
 * Drives the rival screen's animator from two static events: a newly found rival fills in the
 * rival card and plays its intro, and a finished battle plays a failure, success or rank-up
 * sequence. Animator clips call back into the public Action and sound methods, which move the
 * rival card onto the map, update the shown rank and, after a one-second delay, start the hex map
 * conquer animation. currentPlayerData and currentConquerAnimationType are shared across these
 * steps. The battle-result branches reuse the rival stored by the last NextPlayer call.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuiRivalScreen : MonoBehaviour {

  /// <summary>
  /// Used both as the duration of the path and scale tweens and as the wait before
  /// OnNextPlayerMoveFinished is raised, so all three stay in step.
  /// </summary>
  private const float tweenTime = 0.7f;
  [SerializeField]
  private Text ownPlayerRankText;
  [SerializeField]
  private GameObject nextPlayerObject;
  [SerializeField]
  private GameObject nextPlayerTweenObject;
  [SerializeField]
  private Image nextPlayerHeroImage;
  [SerializeField]
  private Image nextPlayerTweenHeroImage;
  [SerializeField]
  private Image nextPlayerHeroBackgroundImage;
  [SerializeField]
  private Image nextPlayerTweenHeroBackgroundImage;
  [SerializeField]
  private Sprite[] heroSprites;
  [SerializeField]
  private Sprite[] heroBackgroundSprites;
  [SerializeField]
  private Text rivalText;
  [SerializeField]
  private Text rivalRandomText;
  [SerializeField]
  private Text rankUpPositionText;
  [SerializeField]
  private Animator animator;
  /// <summary>
  /// Set by the Successful and RankUp branches of Init. ActionOnFinishConquerAnimation reads it and
  /// clears it.
  /// </summary>
  private bool waitForSuccessfulAnimationFinished;

  private PlayerData currentPlayerData;

  private Audio audioSystem;
  
  /// <summary>
  /// Both ranks are set only in the RankUp branch. A lower number is a better place.
  /// </summary>
  private int currentRank;
  private int virtualRank;
  
  /// <summary>
  /// Starts at None so that the first NextPlayer call passes the duplicate check in Init.
  /// </summary>
  private ConquerAnimationType currentConquerAnimationType = ConquerAnimationType.None;
  
  /// <summary>
  /// All three events are static, so subscribers hear every instance without holding a reference to
  /// one.
  /// </summary>
  public delegate void OnNextPlayerMoveStartedHandler();

  public static event OnNextPlayerMoveStartedHandler OnNextPlayerMoveStarted;

  public delegate void OnNextPlayerMoveFinishedHandler();

  public static event OnNextPlayerMoveFinishedHandler OnNextPlayerMoveFinished;

  public delegate void OnRivalAnimationStartedHandler(ConquerAnimationType conquerAnimationType);

  public static event OnRivalAnimationStartedHandler OnRivalAnimationStarted;
  
  private void Start() {
    audioSystem = AudioLocator.GetAudio();
  }

  /// <summary>
  /// Each subscription is paired with an unsubscription in OnDisable, so a disabled screen reacts
  /// to neither event.
  /// </summary>
  private void OnEnable() {
    UiHexMapProgression.OnNextPlayerFound += HandleOnNextPlayerFound;
    GuiMapResult.OnGameHasCorrectFinished += HandleOnGameHasCorrectFinished;
  }

  private void OnDisable() {
    UiHexMapProgression.OnNextPlayerFound -= HandleOnNextPlayerFound;
    GuiMapResult.OnGameHasCorrectFinished -= HandleOnGameHasCorrectFinished;
  }

  private void HandleOnNextPlayerFound(PlayerData playerData, int heroId) {
    // Init reads the hero index from WorldMapController itself, so heroId is not passed on.
    Init(playerData, ConquerAnimationType.NextPlayer);
  }

  /// <summary>
  /// A won battle shows the climb in rank when conquering the selected tile promises one.
  /// </summary>
  private void HandleOnGameHasCorrectFinished(bool isSuccessful) {
    if (!isSuccessful) {
      Init(currentPlayerData, ConquerAnimationType.Failure);
    } else if (WorldMapController.Instance.GetVirtualHighscoreRank() < WorldMapController.Instance.GetCurrentHighscoreRank()) {
      Init(currentPlayerData, ConquerAnimationType.RankUp);
    } else {
      Init(currentPlayerData, ConquerAnimationType.Successful);
    }
  }

  #region ANIMATION SOUNDS

  /// <summary>
  /// Every sound method checks audioSystem, which stays null until Start has run and may also be
  /// null if the locator returns none.
  /// </summary>
  public void HighScoreAppearSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.Swoosh);
  }

  public void DissSpinSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.UISettings);
  }

  public void YourRivalSloganAppearSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.Drums);
  }

  public void NewRivalSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.UpgradeFinished);
  }

  public void StrokeAppearSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.HitSkull);
  }

  public void ConqueringSloagAppearSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.ObjectiveWon);
  }

  public void ConqueringSuccessfull() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.VikingCheer02);
  }

  public void ConqueringUnsuccessfullSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.VikingLoss02);
  }
  
  public void ArrowHitSingle() {
    if (audioSystem != null) 
      audioSystem.PlaySound(SoundId.ArrowHitSingle);
  }

  public void HammerHitSound() {
    if (audioSystem != null) {
      // Plays two sounds at once. Only the first passes the extra 4f argument.
      audioSystem.PlaySound(SoundId.BattleLoss, 4f);
      audioSystem.PlaySound(SoundId.HitSound2);
    }
  }

  public void AxeHitSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.HitSound4);
  }

  public void ArrowReflectSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.SoldierGlassCrack);
  }

  public void RankUpCheerSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.CheeringCrowd);
  }

  public void RankUpSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.Victory);
  }

  public void JumpRankUpSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.XPReward);
  }

  public void RivalHighscoreEntryBurnSound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.BombDrop);
  }

  public void RivalBlowAwaySound() {
    if (audioSystem != null)
      audioSystem.PlaySound(SoundId.BombXplosion);
  }

  #endregion

  public void ActionOnMoveRival() {
    // StartNextRivalAnimation spreads the card flight over several frames, so it must run as a
    // coroutine.
    StartCoroutine(StartNextRivalAnimation());
  }
  
  public void ActionOnUpdateRank() {
    // virtualRank is filled only by a RankUp Init. Before that it is 0 and shows "0.". With
    // virtualRank 3 the text is "3.".
    ownPlayerRankText.text = virtualRank + ".";
  }

  public void ActionOnFinishConquerAnimation() {
    // The first call after a Successful or RankUp start clears the flag. For RankUp that call
    // returns without scheduling anything, so only a later call starts the map animation. Failure
    // and NextPlayer schedule it on every call.
    if (waitForSuccessfulAnimationFinished) {
      waitForSuccessfulAnimationFinished = false;
      if (currentConquerAnimationType == ConquerAnimationType.RankUp) {
        return;
      }
    }
    
    // Invoke finds the method by its string name, so renaming StartHexMapConquerAnimation would
    // stop it from being called without a compile error.
    Invoke("StartHexMapConquerAnimation", 1f);
  }

  #region START ANIMATIONS
  
  public void Init(PlayerData playerData, ConquerAnimationType conquerAnimationType) {
    // A repeated NextPlayer is ignored while NextPlayer is still the current type. Every other
    // type always runs again.
    if (conquerAnimationType == ConquerAnimationType.NextPlayer &&
        currentConquerAnimationType == conquerAnimationType) {
      return;
    }

    currentConquerAnimationType = conquerAnimationType;
    switch (conquerAnimationType) {
      case ConquerAnimationType.NextPlayer:
        // This branch is the only place currentPlayerData is set. The battle-result branches pass
        // the stored value back in.
        currentPlayerData = playerData;
        nextPlayerObject.SetActive(true);
        
        rivalText.text = playerData.PlayerName;
        // The integer Random.Range excludes its upper bound, so every slogan index is valid.
        int randomIndex = Random.Range(0, RivalTexts.RivalText.Length);
        rivalRandomText.text = "- " + RivalTexts.RivalText[randomIndex] + " -";
        
        // One hero index selects from both sprite arrays, so it must be below the length of each.
        int nextPlayerHero = WorldMapController.Instance.GetNextPlayerHero(false);
        nextPlayerHeroImage.sprite = heroSprites[nextPlayerHero];
        nextPlayerTweenHeroImage.sprite = heroSprites[nextPlayerHero];
        nextPlayerHeroBackgroundImage.sprite = heroBackgroundSprites[nextPlayerHero];
        nextPlayerTweenHeroBackgroundImage.sprite = heroBackgroundSprites[nextPlayerHero];
        
        nextPlayerObject.GetComponent<FacebookAvatarImage>().SetFacebookID(playerData.AvatarUrl);
        nextPlayerTweenObject.GetComponent<FacebookAvatarImage>().SetFacebookID(playerData.AvatarUrl);
        
        // Shrinks the flying copy until it is practically invisible. StartNextRivalAnimation
        // enlarges it when the flight begins.
        nextPlayerTweenObject.transform.localScale = Vector3.one * 0.001f;
        SetAnimationTrigger("StartAppStart");
        break;
      
      case ConquerAnimationType.Failure:
        SetAnimationTrigger("StartFailure");
        break;
      
      case ConquerAnimationType.Successful:
        waitForSuccessfulAnimationFinished = true;
        SetAnimationTrigger("StartSuccess");
        // Both triggers are set in the same call. The animator controller decides when each is
        // consumed.
        SetAnimationTrigger("StartIdle");
        break;
      
      case ConquerAnimationType.RankUp:
        waitForSuccessfulAnimationFinished = true;
        currentRank = WorldMapController.Instance.GetCurrentHighscoreRank();
        virtualRank = WorldMapController.Instance.GetVirtualHighscoreRank();
        
        // Ranks count down toward 1, so the gain is current minus virtual. For current 5 and
        // virtual 3 the gain is 2, which selects the plural key. A gain of 0 or less is shown as
        // 1.
        var rankDifference = currentRank - virtualRank;
        if (rankDifference <= 0) {
          rankDifference = 1;
        }

        if (rankDifference == 1) {
          rankUpPositionText.text = rankDifference + " " + I2.Loc.ScriptLocalization.Get("HexMap.Highscore.RankPosition");
        } else {
          rankUpPositionText.text = rankDifference + " " + I2.Loc.ScriptLocalization.Get("HexMap.Highscore.RankPositions");          
        }
        
        SetAnimationTrigger("StartSuccess");
        // For virtual 1 and current 1 the animator only idles. For current 2 it plays the 2-to-1
        // clip. For current 4 it plays the 3-to-1 clip, which covers every current rank above 2.
        // Any other pair uses the generic clip.
        if (virtualRank == 1 && currentRank == 1) {
          SetAnimationTrigger("StartIdle");
        } else if (virtualRank == 1 && currentRank == 2) {
          SetAnimationTrigger("StartRankUp2To1");
        } else if (virtualRank == 1 && currentRank > 2) {
          SetAnimationTrigger("StartRankUp3To1");
        } else {
          SetAnimationTrigger("StartRankUp");
        }

        break;
    }

    // Raised after every Init that passes the duplicate check, with the type just stored.
    if (OnRivalAnimationStarted != null) {
      OnRivalAnimationStarted(currentConquerAnimationType);
    }
  }

  private void SetAnimationTrigger(string animationTriggerString) {
    Debug.Log("SetAnimationTrigger - animationTriggerString: " + animationTriggerString);
    animator.SetTrigger(animationTriggerString);
  }
  
  #endregion

  /// <summary>
  /// If no object carries the UiNextPlayerTarget tag, the end point stays at this screen's own
  /// position and the card arcs back near its start.
  /// </summary>
  private IEnumerator StartNextRivalAnimation() {
    if (OnNextPlayerMoveStarted != null) {
      OnNextPlayerMoveStarted();
    }
    
    Vector3 startPosition = transform.position;

    GameObject goUINextPlayerTarget = GameObject.FindGameObjectWithTag("UiNextPlayerTarget");
    
    Vector3 endPosition = transform.position;

    if (goUINextPlayerTarget != null) {
      endPosition = goUINextPlayerTarget.transform.position;
    }

    // The middle control point covers 1/1.2 of the horizontal gap toward the target and rises by a
    // quarter of the vertical gap. For start (0,0) and end (-120,40) it is (-100,10,0).
    float xDistance = Mathf.Abs(endPosition.x - startPosition.x);
    float yDistance = Mathf.Abs(endPosition.y - startPosition.y);
    float xFactor = startPosition.x < endPosition.x ? 1 : -1;
    // The z value is zeroed on the end point and the middle point, but the start point keeps its
    // own z.
    endPosition.z = 0;
    
    Vector3[] pathPositions = new Vector3[] {
      startPosition,
      new Vector3(startPosition.x + xDistance / 1.2f * xFactor, startPosition.y + yDistance / 4, 0),
      endPosition
    };

    // The static card hides and the tweened copy appears at twice its size. It then shrinks to
    // normal size while it flies.
    nextPlayerObject.SetActive(false);
    nextPlayerTweenObject.transform.localScale = Vector3.one * 2f;
    
    nextPlayerTweenObject.transform.DOPath(pathPositions, tweenTime, PathType.CatmullRom, PathMode.Full3D);
    nextPlayerTweenObject.transform.DOScale(Vector3.one, tweenTime);
    
    // The wait is a fixed time equal to the tween length. It does not use a tween completion
    // callback.
    yield return new WaitForSeconds(tweenTime);
    
    if (OnNextPlayerMoveFinished != null) {
      OnNextPlayerMoveFinished();
    }
    
    yield return new WaitForSeconds(0.2f);
    // The copy is hidden again at its final position, which this method does not reset.
    nextPlayerTweenObject.transform.localScale = Vector3.one * 0.001f;
  }
  
  private void StartHexMapConquerAnimation() {
    // Every type except Failure counts as a win here.
    WorldMapController.Instance.StartConquerAnimation(currentConquerAnimationType != ConquerAnimationType.Failure);
  }

  /// <summary>
  /// None is only the starting value. Init has no case for it.
  /// </summary>
  public enum ConquerAnimationType {
    RankUp,
    Successful,
    Failure,
    NextPlayer,
    None
  }
}
