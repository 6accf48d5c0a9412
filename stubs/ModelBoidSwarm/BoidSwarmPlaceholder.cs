// Stand-in for the Model.BoidSwarm namespace: only a placeholder. src/UnitCreator.cs imports this namespace but
// uses none of its members; a C# namespace can't exist without a type, so this one holds it.
namespace Model.BoidSwarm
{
    public static class BoidSwarmPlaceholder { }
}
