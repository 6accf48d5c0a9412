// Stand-in for the Telledor library (Telledor): only a placeholder. JalraRia/UI's
// UISinglePlayerLeagueEntry, UISinglePlayerLeagueReward and UISinglePlayerLeagueTile import this
// namespace but use none of its members; a C# namespace can't exist without a type, so this one
// holds it.
namespace Telledor
{
    public static class TelledorPlaceholder { }
}
