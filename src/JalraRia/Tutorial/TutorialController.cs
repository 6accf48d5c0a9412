namespace JalraRia.Tutorial
{
    /// <summary>
    /// The tutorial as the JalraRia code names it (JalraRia.Tutorial.TutorialController): the one
    /// global TutorialController, reached through this namespace.
    /// </summary>
    public static class TutorialController
    {
        public static global::TutorialController Instance
        {
            get { return global::TutorialController.Instance; }
        }
    }
}
