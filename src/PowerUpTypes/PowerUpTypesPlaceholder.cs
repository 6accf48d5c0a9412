// Placeholder of the project's own namespace PowerUpTypes: SwarmFX.cs imports it but uses none of
// its members (its power-up types are PowerUp.PowerUpType); a C# namespace can't exist without a
// type, so this one holds it.
namespace PowerUpTypes
{
    internal static class PowerUpTypesPlaceholder { }
}
