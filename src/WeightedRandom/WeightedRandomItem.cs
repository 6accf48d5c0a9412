namespace WeightedRandom
{
    /// <summary>
    /// One choice of a WeightedRandom: the value it returns and its weight.
    /// </summary>
    public class WeightedRandomItem<T>
    {
        public readonly T Value;
        public readonly int Weight;

        public WeightedRandomItem(T value, int weight)
        {
            Value = value;
            Weight = weight;
        }
    }
}
