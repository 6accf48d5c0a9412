namespace Enums
{
    // Saved and sent as an int. Hero ids hold the nation in the hundreds (Vikings_* heroes are
    // 100-105, so Vikings is 1), the saved default nation 1 is Vikings, and 0 is the unset value.
    public enum NationType
    {
        None = 0,
        Vikings = 1,
        Romans = 2,
    }
}
