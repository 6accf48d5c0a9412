/*
 * Drives one slot of the respawn panel. Init stores the parent panel, slot index and price, and
 * sets the strength icon, lock overlay, highlight colours, price label and currency sprite. A
 * click forwards those stored values to GuiGameRespawn.ActionOnItemClick. SelectItem only toggles
 * the highlight colours, so the parent can move the selection without reinitialising. The strength
 * icon comes from comparing the slot's configured boid size with the bounds in
 * Balancing.MaxCollectableBoids.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiGameRespawnItem : MonoBehaviour
{
    [SerializeField] Button button;
    [SerializeField] Image imageGroupStrength; 
    [SerializeField] Image currencyImage;
    [SerializeField] Text currencyText;
    [SerializeField] Text lockedText;

    [SerializeField] Sprite rubySprite;
    [SerializeField] Sprite goldSprite;
    [SerializeField] Sprite legionSprite;
    [SerializeField] GameObject goLocked;
    [SerializeField] Image[] imagesToColor;
    [SerializeField] Sprite[] SpritesGroupStrength;
    
    /// <summary>
    /// Set by Init, which must run before the item can be clicked.
    /// </summary>
    private GuiGameRespawn parentPanel;
    private int currentIndex;
    private RewardType currentCurrencyType;
    private int currentCurrencyValue;
    
    public void ActionOnItemClick()
    {
        parentPanel.ActionOnItemClick(currentIndex, currentCurrencyType, currentCurrencyValue);
    }

    public void Init(GuiGameRespawn parent, int index,bool isEnabled, bool isActive, RewardType currencyType, int currencyValue)
    {
        parentPanel = parent;
        currentIndex = index;
        currentCurrencyType = currencyType;
        currentCurrencyValue = currencyValue;

        // PlayerLegionToBoidSize is indexed by slot, and SpritesGroupStrength needs an entry for
        // every strength GetSwarmStrength can return.
        int swarmStrength = GetSwarmStrength (Balancing.Instance.PlayerLegionToBoidSize[index]);
        imageGroupStrength.sprite = SpritesGroupStrength[swarmStrength];
        
        // Items that are not enabled cannot be clicked and show the lock overlay.
        button.interactable = isEnabled;
        goLocked.SetActive(!isEnabled);
        
        // Full white marks the active item and half grey the others, matching the colours
        // SelectItem uses.
        if (isActive)
        {
            foreach (Image image in imagesToColor)
            {
                image.color = new Color(1f,1f,1f,1f);
            }
            currencyText.color =  new Color(1f,1f,1f,1f);
        }
        else
        {
            foreach (Image image in imagesToColor)
            {
                image.color = new Color(0.5f,0.5f,0.5f,1f);
            }
            currencyText.color =  new Color(0.5f,0.5f,0.5f,1f);
        }
        
        
        // A positive value shows as a cost such as "-3"; zero shows the localized respawn text.
        // For locked items the value is a level and this label is hidden below.
        if (currencyValue > 0)
        {
            currencyText.text = "-" + currencyValue;
        }
        else
        {
            currencyText.text = I2.Loc.ScriptLocalization.Get("Panel.Respawn");
        }

        // Shown again before the switch, because an item reused after being locked would otherwise
        // keep its price hidden.
        currencyText.enabled = true;
        currencyImage.enabled = true;
        
        if (lockedText != null)
        {
            lockedText.enabled = false;
        }
        
        switch (currencyType)
        {
            // Locked slot: hides the price and replaces "[lv]" in the localized hint with the
            // level, e.g. 5 becomes "5".
            case RewardType.None:
                if (lockedText != null)
                {
                    lockedText.enabled = true;
                }
                currencyImage.enabled = false;
                currencyText.enabled = false;
                if (lockedText != null)
                {
                    lockedText.text = I2.Loc.ScriptLocalization.Get("Legion.UnlockLevel").Replace("[lv]",currencyValue.ToString("D"));
                }
                break;
            case RewardType.Legion:   
                currencyImage.sprite = legionSprite;
                break;
            case RewardType.Gold:  
                currencyImage.sprite = goldSprite;
                break;
            default:    
                currencyImage.sprite = rubySprite;
                break;
        }
    }

    public void SelectItem(bool isSelected)
    {
        if (isSelected)
        {
            foreach (Image image in imagesToColor)
            {
                image.color = new Color(1f,1f,1f,1f);
            }
            currencyText.color =  new Color(1f,1f,1f,1f);
        }
        else
        {
            foreach (Image image in imagesToColor)
            {
                image.color = new Color(0.5f,0.5f,0.5f,1f);
            }
            currencyText.color =  new Color(0.5f,0.5f,0.5f,1f);
        }
    }
    
    /// <summary>
    /// Scans from the highest bound downward and returns the first i with boidCount above bound i -
    /// 1, or 0. Example: bounds 10, 20, 30 and count 25 return 2 (25 &gt; 20); count 5 returns 0.
    /// Results range from 0 to Count - 1.
    /// </summary>
    private int GetSwarmStrength(int boidCount)
    {
        var boidBounds = Balancing.Instance.MaxCollectableBoids;
        var swarmTypeCount = Balancing.Instance.MaxCollectableBoids.Count;
			
        for (int i = swarmTypeCount - 1; i > 0; i--)
        {
            if (boidCount > boidBounds[i - 1])
            {
                return i;
            }
        }

        return 0;
    }
}
