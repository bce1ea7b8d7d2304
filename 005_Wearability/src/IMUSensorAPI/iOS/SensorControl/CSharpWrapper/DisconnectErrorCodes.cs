using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    /// <summary>
    /// Reason codes passed to IControllerDelegate.OnSensorDisconnected
    /// </summary>
    public static class DisconnectErrorCodes
    {
        /// <summary>
        /// Passed as an int. OnSensorDisconnected sends 0 for an empty errorMsg and 1 for any other
        /// text.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// The sensor was disconnected on request
            /// </summary>
            SensorCommunicationIsOk = 0,
            /// <summary>
            /// The link to the sensor was lost
            /// </summary>
            SensorCommunicationIsLost = 1
        }
    }
}
