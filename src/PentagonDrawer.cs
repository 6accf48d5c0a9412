using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Draws a skill polygon whose vertex distances run from BaseValue (zero skill) to 1 + BaseValue
/// (skill at its maximum).
/// </summary>
public class PentagonDrawer : MonoBehaviour 
{
    #region Variables
    public float MaxTime;
    #endregion
    #region Inspector
    [SerializeField] UIPolygon pentagon;
    [SerializeField] PentagonType type;
    #endregion

    #region Private
    private int sides;
    private float baseValue;
    private int rotation;
    #endregion

    #region Properties

    public int Sides
    {
        private get
        {
            return sides;
        }
        set
        {
            sides = value;
        }
    }

    public float BaseValue
    {
        private get
        {
            return baseValue;
        }
        set
        {
            baseValue = value;
        }
    }

    public int Rotation
    {
        get
        {
            return rotation;
        }
        set
        {
            rotation = value;
        }
    }
    #endregion

    #region Unity Functions
    public void OnEnable()
        {
            
        }
    #endregion

    #region Public
    public void SetDefaultDistances()
    {
        // Fills Sides + 1 entries; the closing vertex that the other methods write at index Sides
        // is part of this array.
        float[] newDistances = new float[Sides + 1];

        for (int i = 0; i <= Sides; i++)
        {
            newDistances[i] = BaseValue;
        }

        StartCoroutine(SetDistances(newDistances));
    }

    IEnumerator SetDistances(float[] newDistances)
    {
        // Drawing waits for the end of the frame, so the polygon changes one frame after the call.
        yield return new WaitForEndOfFrame();
        pentagon.DrawPolygon(Sides, newDistances, Rotation);
    }

    // draw pentagon, return the indices whose new value is bigger than the old one
    public List<int> DrawPentagon(float[] playerValues, float[] maxValues, float alphaVal = 0.5f)
    {
        // Writes into the polygon's own distance array, which must hold at least Sides + 1 entries
        // for the closing vertex.
        float[] newDistances = pentagon.VerticesDistances;
        List<int> indizesSkillsSwitched = new List<int>();

        for (int i = 0; i < Sides; i++)
        {
            // Maps a value from 0..max+BaseValue onto BaseValue..1+BaseValue, e.g. with BaseValue
            // 0.2 and max 10, a value of 0 gives 0.2.
            float dist = Helpers.FXLinear(playerValues[i], 0, maxValues[i] + BaseValue, BaseValue, 1 + BaseValue, false);
            if (dist > newDistances[i])
            {
                indizesSkillsSwitched.Add(i);
            }
            DebugController.Log(((SkillPentagonType)i).ToString() + " new: " + dist + " old: " + pentagon.VerticesDistances[i]);
            newDistances[i] = dist;
            if (i == 0)
            {   //connect first and last vertex of pentagon, start drawing on right top edge (start on first vertex)
                newDistances[Sides] = dist;
            }

        }
        UpdateAlpha(alphaVal);
        StartCoroutine(SetDistances(newDistances));        
        return indizesSkillsSwitched;
    }

    /// <summary>
    /// Takes an "index_value" string, e.g. "2_0.75" sets vertex 2 to 0.75; a malformed string
    /// throws on parse.
    /// </summary>
    void FillSelectedVertex(string valueId)
    {
        float[] newDistances = pentagon.VerticesDistances;
        string[] parts = valueId.Split('_');
        int index = int.Parse(parts[0]);
        float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
        newDistances[index] = value;
        if (index == 0)
        {   //connect first and last vertex of pentagon, start drawing on right top edge (start on first vertex)
            newDistances[Sides] = value;
        }
        pentagon.DrawPolygon(Sides, newDistances, Rotation);
    }

    public void UpdateAlpha(float alpha)
    {
        pentagon.color = new Color(pentagon.color.r, pentagon.color.g, pentagon.color.b, alpha);
        pentagon.UpdatePolygon();
    }
    #endregion
}
