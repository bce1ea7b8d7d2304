namespace ValedoHome
{
    // The state of the personal plan screen
    public enum PersonalPlanState
    {
        /// <summary>
        /// First member, so it is the value of an unset field.
        /// </summary>
        Normal,
        EditMode
    }
}
