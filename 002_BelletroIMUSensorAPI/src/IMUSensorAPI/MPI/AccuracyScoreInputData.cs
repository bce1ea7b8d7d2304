/*
 * Carries the inputs for the accuracy score: paired ideal and user points, star thresholds and
 * level. The two paths must have the same length.
 */
using Belletro.Common.KinematicMath;


namespace Belletro.IMUSensorAPI.MPI
{
    public class AccuracyScoreInputData
    {
        #region properties

        public Point[] IdealPath { get; set; }

        public Point[] UserPath { get; set; }

        public ScoreStars Stars { get; set; }

        public float PlayingTime { get; set; }

        public float Level { get; set; }

        #endregion
    }
}
