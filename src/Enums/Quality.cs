namespace Enums
{
    // The options dropdown lists High, Medium, Low and casts its index straight to and from this
    // enum (GuiOptionMenu); the value is also saved as an int.
    public enum Quality
    {
        High = 0,
        Medium = 1,
        Low = 2,
    }
}
