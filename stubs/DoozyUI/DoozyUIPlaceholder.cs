// Stand-in for the DoozyUI namespace: only a placeholder. src/UnitCreator.cs imports this namespace but
// uses none of its members; a C# namespace can't exist without a type, so this one holds it.
namespace DoozyUI
{
    public static class DoozyUIPlaceholder { }
}
