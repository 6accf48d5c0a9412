using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared pool of colour indices; an index points into both Colors and ColorNames, so the two lists
/// must keep the same length and order.
/// </summary>
public class PlayerColors : MonoBehaviour
{
    /// <summary>
    /// Liste der freien Indizes der Colors-Liste.</summary>
    public static List<int> FreeColorsSlots = new List<int>();
    /// <summary>
    /// Liste der möglichen Farben für Boids und deren Pfade.</summary>
    public static List<Color32> Colors = new List<Color32>{
		new Color32 (170, 200, 240, 255),
		new Color32 (90, 50, 5, 255),
		new Color32 (255, 121, 0, 255),
		new Color32 (124, 92, 255, 255),
		new Color32 (248, 190, 22, 255),
		new Color32 (40, 120, 60, 255),
		new Color32 (54, 216, 198, 255),
		new Color32 (210, 30, 110, 255),
		new Color32 (152, 150, 164, 255),
		new Color32 (185, 58, 50, 255)
	};
    /// <summary>
    /// Liste der möglichen Farbnamen für Boids und deren Pfade.</summary>
    public static List<string> ColorNames = new List<string>{
		"Blue",
		"Brown",
		"Orange",
		"Purple",
		"Yellow",
		"Green",
		"Cyan",
		"Pink",
		"Gray",
		"Red"};

    /// <summary>
    /// Resets the color slots and removes the player color id.
    /// </summary>
    public static void ResetColorSlots()
    {
        FreeColorsSlots.Clear();
        FillColorPool();

        // The local player's own colour is taken out of the pool so no other player is given it.
        FreeColorsSlots.Remove(OptionController.Instance.PlayerColorId);
    }

    /// <summary>
    /// Gets the color slot identifier.
    /// </summary>
    public static int GetColorSlotId()
    {
        if (FreeColorsSlots.Count == 0)
        {
            // When the pool is empty it is refilled with every index, so colours, including the
            // local one, can be handed out twice.
            FillColorPool();
        }
        // Slots are handed out in order, and freed ones go to the back of the list.
        int colorId = FreeColorsSlots[0];
        FreeColorsSlots.RemoveAt(0);
        return colorId;
    }
    /// <summary>
    /// Frees the color slot identifier for usage.
    /// </summary>
    public static void FreeColorSlotId(int colorId)
    {
        // No duplicate check; freeing the same id twice lets it be handed out twice.
        FreeColorsSlots.Add(colorId);
    }
    private static void FillColorPool()
    {
        int count = Colors.Count;
        for (int i = 0; i < count; i++)
        {
            FreeColorsSlots.Add(i);
        }
    }
}
