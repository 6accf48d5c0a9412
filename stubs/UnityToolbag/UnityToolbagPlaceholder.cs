// Stand-in for UnityToolbag (UnityToolbag): only a placeholder. SetXPText.cs imports this namespace
// but uses none of its members; a C# namespace can't exist without a type, so this one holds it.
namespace UnityToolbag
{
    public static class UnityToolbagPlaceholder { }
}
