// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio): only a placeholder.
// GuiLeaderboardResult.cs imports this namespace but uses none of its members; a C# namespace can't
// exist without a type, so this one holds it.
namespace DarkTonic.MasterAudio
{
    public static class MasterAudioPlaceholder { }
}
