/// <summary>
/// A fixed list of rival slogans that are not run through localization. When Init sets up a new
/// rival, GuiRivalScreen picks one entry at random, using Random.Range over the array length, and
/// shows it between dashes. The array must not be empty, because index 0 would then be out of
/// range.
/// </summary>
public static class RivalTexts
{
    public static string[] RivalText = new string[]
    {
        "Klopskind",
        "Krampfadergeschwader",
        "Labertasche",
        "Landkreismatratze",
        "Mafiatorte",
        "Mietmaul",
        "Maulpesto",
        "Nullchecker",
        "Ossiporsche",
        "Pappnase",
        "Perlhuhn",
        "Pestlippe",
        "Playa",
        "Pommespanzer",
        "Pulloverschwein",
        "Saftschubse",
        "Smombie",
        "Schleckrosine",
        "Swager",
        "Stockente",
        "Schnitzel",
        "Schrittschwitzer",
        "Spargelstecher",
        "Taschendrachen",
        "Tinderella",
        "Waldapotheker",
        "Wandelmasse",
        "Zornröschen",
        "Abschleppwagen",
        "Beatwolle",
        "Babo",
        "Captain Obvious",
        "Eierkocher",
        "Hobbyangler",
        "Käpt´n Wasserstoff",
        "Alpha Kevin",
        "Bildschirmbräune",
        "Bettie",
        "Bodenturner",
        "Fashion-Victim",
        "Poblemiker",
        "Rauchmelder",
        "Wannabe",
        "Warmduscher",
        "Actionman",
        "Azzlack",
        "Bankwärmer",
        "Eckenkind",
        "Ich-AG",
        "Isso!",
        "Katastophomir",
        "King",
        "Knecht Huso",
        "McDreist",
        "Partybus",
        "Spacetaxi",
        "Spielkind",
        "Whale-Tail",
        "Wudi",
    };
}
