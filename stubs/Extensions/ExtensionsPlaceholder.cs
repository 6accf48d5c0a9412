// Stand-in for the Extensions namespace: only a placeholder. src/UnitCreator.cs imports this namespace but
// uses none of its members; a C# namespace can't exist without a type, so this one holds it.
namespace Extensions
{
    public static class ExtensionsPlaceholder { }
}
