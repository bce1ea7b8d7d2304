using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.RoM;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.RomProcessorAdapter
{
    /// <summary>
    /// Interface to inject a wrapper of IRoMProcessor into the VT.
    /// Scope: Only VT related functionality, kept small by design
    /// </summary>
    public interface IRoMProcessorAdapter : IRoMProcessor
    {
        /// <summary>
        /// Caprure and measuremt of the RoM for one plane, can only capturen one RoM per plane.
        /// Keeps the one with the higher value.
        /// </summary>
        /// <param name="romPlane">The romPlane</param>
        /// <param name="romValueQuaternion">quaternion measured by the IMU</param>
        void CaptureRoM(RoMPlane romPlane, Quaternion romValueQuaternion);
    }
}
