/*
 * Computes the three MPI scores for one movement. It collects smoothness, isolation and accuracy
 * inputs from the movement monitor adapter and passes them together to one MPICalculator, which
 * this adapter creates and owns.
 */
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.MPI;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MPICalculatorAdapter
{
    public class MPICalculatorAdapter : IMPICalculatorAdapter
    {
        private readonly IMovementMonitorAdapter movementMonitorAdapter;
        private readonly MPICalculator mpiCalculator;

        public MPICalculatorAdapter(IMovementMonitorAdapter movementMonitorAdapter)
        {
            this.movementMonitorAdapter = movementMonitorAdapter;
            mpiCalculator = new MPICalculator();
        }

        /// <summary>
        /// The smoothness and isolation inputs are fetched with no arguments, so they come from
        /// whatever the monitor adapter holds at call time. Only accuracy is derived from the user
        /// path and ideal path passed in here. All three are gathered before the single
        /// CalculateMPIs call.
        /// </summary>
        public Scores CalculateMPIScores(Point[] userPath, Point[] idealPath)
        {
            var smoothness = movementMonitorAdapter.GetSmoothnessScoreInputData();
            var isolation = movementMonitorAdapter.GetIsolationScoreInputData();
            var accuracy = movementMonitorAdapter.GetAccuracyScoreInputData(userPath, idealPath);

            return mpiCalculator.CalculateMPIs(smoothness, isolation, accuracy);
        }
    }
}
