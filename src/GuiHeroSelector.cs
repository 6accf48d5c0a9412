/*
 * A single hero entry in the hero menu. InitHero stores the hero, loads its small icon from
 * Resources and shows either the unlock level or a short name. Locked or unowned heroes are greyed
 * out and get a ribbon. SetHeroActive switches between the gold and the plain background and frame
 * sprites. OnEnable subscribes to hero value changes, and the entry whose Hero has the same Id
 * redraws itself through InitHero. A click is passed up to the nearest GuiHeroMenu.
 */
using UnityEngine;
using UnityEngine.UI;


public class GuiHeroSelector : MonoBehaviour
{
	public Hero Hero;
	[SerializeField] public  GameObject RibbonLock;
	[SerializeField] public GameObject RibbonNotOwned;
	[SerializeField] private Image imageHero;
	[SerializeField] private Image imageBackground;
	[SerializeField] private Image imageSelectedFrame;
	[SerializeField] private Sprite spriteGoldBackground;
	[SerializeField] private Sprite spriteGoldSelectedFrame;
	[SerializeField] private Sprite spriteBackground;
	[SerializeField] private Sprite spriteSelectedFrame;
	[SerializeField] private Text textHeroUnlockLevel;


	void OnEnable()
	{
		Hero.OnHeroValuesChanged += HandleOnHeroValuesChanged;
	}

	void OnDisable()
	{
		Hero.OnHeroValuesChanged -= HandleOnHeroValuesChanged;
	}

	public void SetHeroActive(bool isActive)
	{
		if(isActive)
		{
			imageBackground.sprite = spriteGoldBackground;
			imageSelectedFrame.sprite = spriteGoldSelectedFrame;
		}
		else
		{
			imageBackground.sprite = spriteBackground;
			imageSelectedFrame.sprite = spriteSelectedFrame;
		}
	}

	/// <summary>
	/// The unlock level is shown only while the nation level is below UnlockLevel and the hero is
	/// still Locked. Otherwise the text is the first word of the localized name: Split() with no
	/// arguments splits on whitespace, so a two-word name keeps only its first word.
	/// </summary>
	public void InitHero(Hero newhero)
	{
		this.Hero = newhero;
		imageHero.sprite = Resources.Load<Sprite>("HeroIcons/" + newhero.Icon + "_small");

		if(Player.Instance.CurrentNation.Level < newhero.UnlockLevel && this.Hero.LockState == LockState.Locked)
		{
			textHeroUnlockLevel.text = "Level " + newhero.UnlockLevel;
		}
		else
		{
			textHeroUnlockLevel.text = I2.Loc.ScriptLocalization.Get(newhero.NameKey).Split()[0];
		}

		// The tints are reset to white first because this method runs again on value changes.
		// Without the reset, an entry that was dimmed earlier would stay grey after the hero is
		// unlocked or bought.
		imageBackground.color = new Color(1f, 1f, 1f);
		imageSelectedFrame.color = new Color(1f, 1f, 1f);
		imageHero.color = new Color(1f, 1f, 1f);

		if(this.Hero.LockState == LockState.Locked)
		{
			RibbonLock.SetActive(true);
			imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
			imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
			imageHero.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else
		{
			RibbonLock.SetActive(false);
			// An unlocked hero whose Ownership is Open is not owned yet. It gets the not-owned
			// ribbon and the same half-grey tint as a locked hero.
			if(this.Hero.Ownership == Ownership.Open)
			{
				RibbonNotOwned.SetActive(true);
				imageBackground.color = new Color(0.5f, 0.5f, 0.5f);
				imageSelectedFrame.color = new Color(0.5f, 0.5f, 0.5f);
				imageHero.color = new Color(0.5f, 0.5f, 0.5f);
			}
			else
			{
				RibbonNotOwned.SetActive(false);
			}
		}
	}

	public void ActionSelectHero()
	{
		// GetComponentInParent also checks this object itself. If no menu is found, the click does
		// nothing.
		GuiHeroMenu guiHeroMenu = GetComponentInParent<GuiHeroMenu>();
		if (guiHeroMenu != null)
		{
			guiHeroMenu.ActionSelectHero(this.Hero);
		}
	}

	void HandleOnHeroValuesChanged(Hero h, bool levelUp)
	{
		// Every entry receives every change, so the Id comparison limits the redraw to the entry
		// showing that hero.
		if(this.Hero.Id == h.Id)
		{
			InitHero(h);
		}
	}
}
