/// <summary>
/// Holds totals of purchased gold, rubies and money spent, converted to and from a JSON object
/// whose keys Gold, Rubies and Money match in both directions.
/// </summary>
class InappStatistic
{
    public int GoldPurchased;
    public int RubiesPruchased;
    public float OverallMoneyInEuroSpend;

    public InappStatistic(JSONObject data)
    {
        // Reads through Deserialize and copies the three fields, so both construction paths apply
        // the same missing-key defaults.
        InappStatistic stats = Deserialize(data);

        GoldPurchased = stats.GoldPurchased;
        RubiesPruchased = stats.RubiesPruchased;
        OverallMoneyInEuroSpend = stats.OverallMoneyInEuroSpend;
    }

    public InappStatistic()
    {
    }

    public static InappStatistic Deserialize(JSONObject data)
    {
        InappStatistic stats = new InappStatistic();
        // A missing key leaves that total at zero.
        if (data.HasField("Gold"))
        {
            // The stored number is cast to int, which drops any fraction, e.g. 12.9 becomes 12.
            stats.GoldPurchased = (int)data.GetField("Gold").n;
        }

        if (data.HasField("Rubies"))
        {
            stats.RubiesPruchased = (int)data.GetField("Rubies").n;
        }

        if (data.HasField("Money"))
        {
            stats.OverallMoneyInEuroSpend = data.GetField("Money").f;
        }

        return stats;
    }

    public JSONObject Serialize()
    {
        JSONObject json = new JSONObject();

        json.AddField("Gold", GoldPurchased);
        json.AddField("Rubies", RubiesPruchased);
        json.AddField("Money", OverallMoneyInEuroSpend);

        return json;
    }

    public override string ToString()
    {
        return "Gold: " + GoldPurchased + " | Rubies: " + RubiesPruchased + " | Money: " + OverallMoneyInEuroSpend + "€";
    }
}
