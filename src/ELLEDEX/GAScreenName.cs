namespace ELLEDEX
{
    /// <summary>
    /// Action names that GAManager's start and return events are logged under.
    /// </summary>
    public static class GAScreenName
    {
        public const string othergames = "othergames";
    }
}
