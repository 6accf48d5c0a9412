// Stand-in for the ArabicSupport plug-in: no Arabic shaping is needed here, and the game only imports the namespace (nothing calls ArabicFixer), so the class is empty.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
    }
}
