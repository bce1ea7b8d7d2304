namespace ValedoHome
{
    // A week tile, or the button that adds a new week
    public enum GUIWeekType
    {
        /// <summary>
        /// As the first member, Normal is the default (0) for an unset field.
        /// </summary>
        Normal,
        button
    }
}
