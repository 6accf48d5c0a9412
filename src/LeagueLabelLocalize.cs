/*
 * Sets this object's Text on each enable to the localized single-player or online league string,
 * chosen by Balancing.Instance; an attached Localize component is destroyed, first supplying its
 * League. term when no online key is set.
 */
using I2.Loc;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LeagueLabelLocalize : MonoBehaviour
{
    [SerializeField]
    private string onlineLeagueLocaKey;

    [SerializeField]
    private string singlePlayerLeagueLocaKey;

    private void OnEnable()
    {
        Localize localize = GetComponent<Localize>();
        if (localize != null)
        {
            if (string.IsNullOrEmpty(onlineLeagueLocaKey) && localize.Term.StartsWith("League."))
            {
                onlineLeagueLocaKey = localize.Term;
                // For example, the term League.Gold gives SinglePlayerLeague.Gold.
                singlePlayerLeagueLocaKey = onlineLeagueLocaKey.Replace("League.", "SinglePlayerLeague.");
            }

            Destroy(localize);
        }

        this.GetComponent<Text>().text = Helpers.GetLocalizedString(Balancing.Instance.IsSinglePlayerLeagueActive ? this.singlePlayerLeagueLocaKey : this.onlineLeagueLocaKey);
    }
}
