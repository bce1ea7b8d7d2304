using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.MPI;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MPICalculatorAdapter
{
    /// <summary>
    /// Simple adapter for the MPI calculator 
    /// </summary>
    public interface IMPICalculatorAdapter
    {
        /// <summary>
        /// Both arguments are Point arrays, so swapping them still compiles; order matters.
        /// </summary>
        Scores CalculateMPIScores(Point[] userPath, Point[] idealPath);
    }
}
