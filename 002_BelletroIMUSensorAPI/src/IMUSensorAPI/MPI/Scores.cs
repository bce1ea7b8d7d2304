namespace Belletro.IMUSensorAPI.MPI
{
    /// <summary>
    /// Container for three optional scores. Null means a score was not set, which differs from a
    /// score of 0.
    /// </summary>
    public class Scores
    {
        /// <summary>
        /// Creates a scores container with no scores set (null)
        /// </summary>
        public Scores()
        {
            this.IsolationScore = null;
            this.SmoothnessScore = null;
            this.AccuracyScore = null;
        }

        /// <summary>
        /// creates a scores container with provided values
        /// </summary>
        /// <param name="isolationScore"></param>
        /// <param name="smoothnessScore"></param>
        /// <param name="accuracyScore"></param>
        public Scores(int isolationScore, int smoothnessScore, int accuracyScore)
        {
            this.IsolationScore = isolationScore;
            this.SmoothnessScore = smoothnessScore;
            this.AccuracyScore = accuracyScore;
        }

        #region Properties

        /// <summary>
        /// Nullable so the parameterless constructor can leave each score unset.
        /// </summary>
        public int? IsolationScore { get; set; }

        public int? SmoothnessScore { get; set; }

        public int? AccuracyScore { get; set; }

        #endregion
    }
}
