namespace ValedoHome
{
    /// <summary>
    /// What a <see cref="ReportPDFExercisePlannerPage"/> shows: a plan's overall graph, a run of its week graphs or a part of its changelog.
    /// </summary>
    public enum ExercisePlannerPDFPageType
    {
        Overall,
        Weeks,
        Changelog
    }
}
