/*
 * Sets how many violations cost one star, with one divisor for each severity.
 */
namespace Belletro.IMUSensorAPI.MPI
{
    public class PenaltyPoints
    {
        #region properties

        public int Mild { get; set; }

        public int Medium { get; set; }

        public int Severe { get; set; }

        #endregion
    }
}
