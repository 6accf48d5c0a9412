using JalraRia.Inapp_Billing;

/// <summary>
/// The potions' side of the in-app catalogue, apart so the rest of BuffController builds without it.
/// </summary>
public partial class BuffController
{
    /// <summary>
    /// The catalogue item that sells the potion (the one whose product id is the potion's id).
    /// </summary>
    public IABItem GetGenericIabItemForBuff(Buff buff)
    {
        if (buff == null || IABController.Instance == null)
        {
            return null;
        }

        return IABController.Instance.GetItemInfo(buff.Id.ToString());
    }
}
