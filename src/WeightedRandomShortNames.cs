// Callers name these types two ways: most as WeightedRandom.WeightedRandom<T> (the namespace),
// the copies under JalraRia/ as plain WeightedRandom<T> without a using. These global names let
// both forms compile; they add nothing to the types in the WeightedRandom namespace.
public class WeightedRandom<T> : global::WeightedRandom.WeightedRandom<T>
{
    public WeightedRandom(global::WeightedRandom.WeightedRandomItem<T>[] items) : base(items)
    {
    }
}

public class WeightedRandomItem<T> : global::WeightedRandom.WeightedRandomItem<T>
{
    public WeightedRandomItem(T value, int weight) : base(value, weight)
    {
    }
}
