/*
 * Rebuilds the player stats table each time it is enabled. It clears the table, then adds four
 * rows from PlayerStats. Each row is instantiated from the prefab, given its localized title,
 * parented under the table and reset to unit scale.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuiPlayerStatsList : MonoBehaviour
{
	[SerializeField]
	private GameObject table;
	
	[SerializeField]
	private GameObject PlayerStatEntryPrefab;

	private void OnEnable()
	{
		FillTable();
	}

	private void FillTable()
	{
		if (table == null)
		{
			return;
		}

		// The table is cleared before the PlayerStats check, so missing stats leave it empty
		// rather than stale.
		Helpers.ClearSlot(table);

		if (PlayerStats.Instance == null)
		{
			return;
		}

		AddStatEntry("Army.BattleVictories", PlayerStats.Instance.BattleVictories);
		AddStatEntry("Army.EnemiesAnnihilated", PlayerStats.Instance.EnemiesAnnihilated);
		AddStatEntry("Army.OwnArmyAnnihilated", PlayerStats.Instance.OwnArmyAnnihilated);
		AddStatEntry("Army.TreasuresConquered", PlayerStats.Instance.TreasuresConquered);
	}

	private void AddStatEntry(string locaKey, uint value)
	{
		if (PlayerStatEntryPrefab == null)
		{
			return;
		}

		string localizedTitle = ScriptLocalization.Get(locaKey);
		if (string.IsNullOrEmpty(localizedTitle))
		{
			// An empty translation falls back to the raw key as the title.
			localizedTitle = locaKey;
		}

		GameObject entryGo = Instantiate(PlayerStatEntryPrefab, table.transform.position, gameObject.transform.rotation) as GameObject;
		GuiPlayerStatsEntry entry = entryGo.GetComponent<GuiPlayerStatsEntry>();
		if (entry != null)
		{
			entry.Init(localizedTitle, value);
			entryGo.transform.SetParent(table.transform);
			// SetParent keeps world scale by default, so the local scale is reset to keep rows at
			// the prefab's size.
			entryGo.transform.localScale = Vector3.one;
		}
		else
		{
			// Instances without a GuiPlayerStatsEntry component are destroyed instead of being
			// added.
			Destroy(entryGo);
		}
	}
}
