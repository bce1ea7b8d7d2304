namespace Belletro.IMUSensorAPI.MPI
{
    /// <summary>
    /// Five star thresholds. The constructor stores them as given, in parameter order, with no
    /// ordering or range applied.
    /// </summary>
    public class ScoreStars
    {
        /// <summary>
        /// Default constructor for creation with object initializer.
        /// </summary>
        public ScoreStars()
        {
        }

        /// <summary>
        /// Constructor method for deserialisation of stars settings
        /// </summary>
        /// <param name="starThreshold1"></param>
        /// <param name="starThreshold2"></param>
        /// <param name="starThreshold3"></param>
        /// <param name="starThreshold4"></param>
        /// <param name="starThreshold5"></param>
        public ScoreStars(double starThreshold1, double starThreshold2, double starThreshold3, double starThreshold4, double starThreshold5)
        {
            this.StarThreshold1 = starThreshold1;
            this.StarThreshold2 = starThreshold2;
            this.StarThreshold3 = starThreshold3;
            this.StarThreshold4 = starThreshold4;
            this.StarThreshold5 = starThreshold5;
        }

        #region Properties

        /// <summary>
        /// With the parameterless constructor and no initializer, every threshold stays 0.
        /// </summary>
        public double StarThreshold1 { get; set; }

        public double StarThreshold2 { get; set; }

        public double StarThreshold3 { get; set; }

        public double StarThreshold4 { get; set; }

        public double StarThreshold5 { get; set; }

        #endregion
    }
}
