/*
 * Runs a tap-counting mini game that sits between the forge, hero or shop screen and the return to
 * that screen. Init uses the screen passed in to pick the anvil or chest art, the tap sound, the
 * title and the number of taps needed, and ActionOnReduceTapsToClose counts each tap down. Every
 * tap that does not finish plays a short squash tween, a red flash outside the shop, and a pooled
 * particle effect. At zero the static finished event is raised and the stored upgrade or hero
 * skill is handed to MainUIController to reopen the screen. Init must run before the first tap,
 * since the count and target screen are kept in its fields.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;

public class GuiVideoMiniGameMenu : MonoBehaviour {

	public delegate void OnVideoMiniGameFinishedHandler (GameScreen goBackToScreen);
	/// <summary>
	/// Static, so every subscriber is told when any instance finishes; the argument is the screen
	/// that Init received.
	/// </summary>
	public static event OnVideoMiniGameFinishedHandler OnVideoMiniGameFinished;

	[SerializeField]
	private Transform tapFxParent;

	[SerializeField]
	private Text tapsToCloseButtonText;

	[SerializeField]
	private GameObject tapObject;

	[SerializeField]
	private PlaySoundOnButtonClick soundButton;

	[SerializeField]
	private GameObject anvilObject;

	[SerializeField]
	private GameObject chestObject;

	[SerializeField]
	private RectTransform tapObjectRectTransform;

	[SerializeField]
	private Image tapObjectImage;

	[SerializeField]
	private Text tapDescriptionText;

	[SerializeField]
	private GameObject pointer;

	/// <summary>
	/// Start and end of the per-tap squash: the end value stretches x by 15 percent and squashes y
	/// by 20 percent.
	/// </summary>
	private Vector3 tweenScaleStartValue = Vector3.one;
	private Vector3 tweenScaleEndValue = new Vector3(1.15f, 0.8f, 1f);

	private Color tweenColorStartValue = Color.white;
	private Color tweenColorEndValue = Color.red;

	private Color tweenPermanentColorStartValue = Color.white;
	/// <summary>
	/// Target colour of the slow looping tint that Init starts for the forge and hero cases.
	/// </summary>
	private Color tweenPermanentColorEndValue = new Color(1f, 0.9764706f, 0.79607844f);

	private Tweener scaleTweener;
	private Tweener colorTweener;
	private Tweener permanentColorTweener;

	private bool isResultFlow;
	private Upgrade currentUpgrade;
	private HeroSkill currentHeroSkill;
	/// <summary>
	/// Keeps its value between runs, so a screen that no case in Init handles leaves the count from
	/// the previous Init (0 at first), and the first tap then finishes at once.
	/// </summary>
	private int tapsToFinishMiniGame = 0;

	private GameScreen previousGameScreen;

	/// <summary>
	/// Awake runs once per object and only a tap hides the pointer, so the hint shows only until
	/// the first tap ever made on this menu.
	/// </summary>
	void Awake () 
	{
		pointer.SetActive (true);
	}

	void OnEnable () 
	{
		// Kills tweens left from a previous showing and restores base scale and colour before the
		// new run.
		ResetTapObject ();
	}

	public void Init(bool resultFlow, object upgradeObject, GameScreen gameScreen)
	{
		isResultFlow = resultFlow;
		previousGameScreen = gameScreen;

		anvilObject.SetActive (false);
		chestObject.SetActive (false);

		switch (gameScreen) 
		{
		case GameScreen.Forge:
		{
			if (soundButton != null) 
			{
				soundButton.sound = SoundId.AnvilTap;
			}
			anvilObject.SetActive (true);
			tapDescriptionText.text = ScriptLocalization.Get ("Panel.VideoMiniGame.Forge.Title");

			currentUpgrade = (Upgrade)upgradeObject;	
			// The product is truncated, so a factor of 0.5 and a price of 25 give 12 taps.
			tapsToFinishMiniGame = (int)(Balancing.Instance.FactorForTapsToCloseForgeVideo * currentUpgrade.GetUpgradePrice ());
			break; 
		}

		case GameScreen.Hero:
		{
			if (soundButton != null) 
			{
				soundButton.sound = SoundId.AnvilTap;
			}			
			anvilObject.SetActive (true);
			tapDescriptionText.text = ScriptLocalization.Get ("Panel.VideoMiniGame.Forge.Title");

			currentHeroSkill = (HeroSkill)upgradeObject;		
			// The unlock price is cast to int before multiplying, and the product is truncated
			// again.
			tapsToFinishMiniGame = (int)(Balancing.Instance.FactorForTapsToCloseForgeVideo * (int)currentHeroSkill.UnlockPrice);			
			break;
		}

		case GameScreen.Shop:
		{
			if (soundButton != null) 
			{
				soundButton.sound = SoundId.HitSound4;
			}
			// close the victory feedback screen since these shops close tap mini game is always entered from victory screen.
			UIFeedbackController.Instance.CloseAllFeedbackScreens();	
			chestObject.SetActive (true);
			tapDescriptionText.text = ScriptLocalization.Get ("Panel.VideoMiniGame.Shop.Title");
			tapsToFinishMiniGame = Balancing.Instance.TapsToOpenChest;
			break; 
		}
		}

		tapsToCloseButtonText.text = tapsToFinishMiniGame.ToString ();

		// The chest is never tinted; for the other screens a half-second white-to-cream pulse
		// loops with no end until KillTweens stops it.
		if (previousGameScreen != GameScreen.Shop) 
		{
			permanentColorTweener = DOTween.To (() => {
				return tweenPermanentColorStartValue;
			}, SetTapObjectColor, tweenPermanentColorEndValue, 0.5f).SetEase (Ease.InOutSine).SetLoops (-1, LoopType.Yoyo);
		}
	}

	public void ActionOnReduceTapsToClose()
	{
		pointer.SetActive (false);

		// Pre-decrement: with 3 taps left the display shows 2, then 1, and the third tap reaches 0
		// and finishes.
		if (--tapsToFinishMiniGame <= 0) 
		{
			// The event is raised before OpenScreen, so handlers learn of the finish before the
			// previous screen is reopened.
			if (OnVideoMiniGameFinished != null) 
			{
				OnVideoMiniGameFinished (previousGameScreen);
			}

			switch (previousGameScreen) 
			{
			case GameScreen.Forge:
			{
				// Reopens the forge with the result flag and upgrade stored by Init.
				MainUIController.Instance.OpenScreen (GameScreen.Forge, isResultFlow, currentUpgrade);
				break; 
			}
			case GameScreen.Hero:
			{
				// The hero screen takes the hero as a HeroIds, so it opens on the skill's hero.
				MainUIController.Instance.OpenScreen (GameScreen.Hero, isResultFlow, (Hero.HeroIds)currentHeroSkill.HeroID, currentHeroSkill);
				break; 
			}
			case GameScreen.Shop:
			{
				// The shop returns with the chest result feedback instead of an item.
				MainUIController.Instance.OpenScreen (GameScreen.Shop, FeedbackScreen.ChestResult);
				break; 
			}
			}
		}
		else 
		{
			PlayTweens ();
			PlayFx ();
			tapsToCloseButtonText.text = tapsToFinishMiniGame.ToString ();
		} 
	}

	void PlayTweens()
	{
		// Resetting first kills running tweens, the looping tint included, so quick taps restart
		// the squash from base scale instead of stacking; the looping tint is not started again.
		ResetTapObject ();

		// Two Yoyo loops: 0.2 s out to the squash and 0.2 s back.
		scaleTweener = DOTween.To (() => {
			return tweenScaleStartValue;
		}, SetTapObjectScale,  tweenScaleEndValue, 0.2f).SetEase (Ease.InOutSine).SetLoops (2, LoopType.Yoyo);

		if (previousGameScreen != GameScreen.Shop) {
			colorTweener = DOTween.To (() => {
				return tweenColorStartValue;
			}, SetTapObjectColor, tweenColorEndValue, 0.2f).SetEase (Ease.InOutSine).SetLoops (2, LoopType.Yoyo);
		}
	}

	private void KillTweens()
	{
		if (scaleTweener != null) 
		{
			// Kill(false) stops without jumping to the end value; ResetTapObject then sets the
			// base values itself.
			scaleTweener .Kill (false);
		}

		if (colorTweener != null) 
		{
			colorTweener.Kill (false);
		}

		if (permanentColorTweener != null) {
			permanentColorTweener.Kill (false);
		}
	}

	private void SetTapObjectScale(Vector3 scaleTo)
	{
		tapObject.transform.localScale = scaleTo;
	}

	private void SetTapObjectColor(Color colorTo)
	{
		tapObjectImage.color = colorTo;
	}

	private void ResetTapObject()
	{
		KillTweens ();
		SetTapObjectScale (tweenScaleStartValue);
		SetTapObjectColor (tweenColorStartValue);
	}

	private void PlayFx()
	{
		// The pool can return null, and that tap then shows no effect.
		GameObject pooledFx = FXPool.Instance.GetPooledObject (FXPool.PoolType.ForgeTapFx);
		if (pooledFx != null) 
		{
			pooledFx.transform.SetParent (tapFxParent);
			// Random offset of up to 50 units sideways and 100 units vertically from the parent's
			// centre.
			pooledFx.transform.localPosition = new Vector3 (Random.Range (-50f, 50f), Random.Range (-100f, 100f), 0f);
			pooledFx.transform.localScale = Vector3.one;
			pooledFx.SetActive (true);
		}
	}
}
