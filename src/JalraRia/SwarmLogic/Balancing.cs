namespace JalraRia.SwarmLogic
{
    /// <summary>
    /// The tuning values are the global Balancing, which most of the code names plainly. Code that
    /// names them as SwarmLogic.Balancing reaches the same instance through this.
    /// </summary>
    public static class Balancing
    {
        public static global::Balancing Instance
        {
            get { return global::Balancing.Instance; }
        }
    }
}
