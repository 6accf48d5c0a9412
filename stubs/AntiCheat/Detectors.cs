// Stand-in for Code Stage Anti-Cheat Toolkit's detectors (CodeStage.AntiCheat.Detectors): the game imports the namespace but starts no detector, so this one empty type only keeps the namespace present.
namespace CodeStage.AntiCheat.Detectors
{
    public sealed class ObscuredCheatingDetector
    {
    }
}
