// Stand-in for the Model.Interface namespace: only a placeholder. src/UnitCreator.cs imports this namespace but
// uses none of its members; a C# namespace can't exist without a type, so this one holds it.
namespace Model.Interface
{
    public static class InterfacePlaceholder { }
}
