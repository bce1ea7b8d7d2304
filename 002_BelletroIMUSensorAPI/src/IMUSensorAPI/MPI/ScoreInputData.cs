/*
 * Carries the inputs for smoothness and isolation scores: a precomputed mean graded against Stars,
 * plus violation counts, each divided by its Penalties divisor.
 */
namespace Belletro.IMUSensorAPI.MPI
{
    public class ScoreInputData
    {
        #region properties

        public float Mean { get; set; }

        public int ViolationCounterMild { get; set; }

        public int ViolationCounterMedium { get; set; }

        public int ViolationCounterSevere { get; set; }

        public ScoreStars Stars { get; set; }

        public PenaltyPoints Penalties { get; set; }

        public float PlayingTime { get; set; }

        public float Level { get; set; }

        #endregion
    }
}
