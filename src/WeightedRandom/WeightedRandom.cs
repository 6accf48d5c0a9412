namespace WeightedRandom
{
    /// <summary>
    /// Picks one item's value at random, each item as likely as its weight against the total
    /// (weights 1 and 3 give 25% and 75%). Items of weight 0 or less are never picked. Draws come
    /// from UnityEngine.Random, or from the instance's own generator once SetRandomSeed is called.
    /// </summary>
    public class WeightedRandom<T>
    {
        private readonly WeightedRandomItem<T>[] items;
        private System.Random seededGenerator;

        public WeightedRandom(WeightedRandomItem<T>[] items)
        {
            this.items = items;
        }

        /// <summary>
        /// Gives this instance its own generator, so the same seed yields the same sequence of picks.
        /// </summary>
        public void SetRandomSeed(int seed)
        {
            seededGenerator = new System.Random(seed);
        }

        /// <summary>
        /// With no items this returns default(T); when no item has a positive weight, the first
        /// item's value.
        /// </summary>
        public T Next()
        {
            if (items.Length == 0)
                return default(T);

            int totalWeight = 0;
            foreach (var item in items)
            {
                if (item.Weight > 0)
                    totalWeight += item.Weight;
            }
            if (totalWeight <= 0)
                return items[0].Value;

            int roll = seededGenerator != null ? seededGenerator.Next(totalWeight) : UnityEngine.Random.Range(0, totalWeight);
            foreach (var item in items)
            {
                if (item.Weight <= 0)
                    continue;
                if (roll < item.Weight)
                    return item.Value;
                roll -= item.Weight;
            }
            return items[items.Length - 1].Value;
        }
    }
}
