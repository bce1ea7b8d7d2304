using System;
using System.Linq;
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    public class XSensVelocitySet : IVelocitySet
    {
        /// <summary>
        /// Eight flags as received from the sensor. Index 7 is the inverted flag that
        /// IsDataReliable reads.
        /// </summary>
        private bool[] statusFlags = new bool[8];

        #region Constructors

        /// <summary>
        /// Creates a velocity set.
        /// </summary>
        public XSensVelocitySet()
        {
            Velocity = new Vector3();
            statusFlags = new bool[8];
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="os"></param>
        public XSensVelocitySet(IVelocitySet os)
        {
            // Unlike the orientation copy, this does not lock the source, and Velocity is assigned
            // directly instead of being rebuilt.
            Velocity = os.Velocity;
            Timestamp = os.Timestamp;

            // Flags go into this instance's own array. A source with fewer than eight flags makes
            // this throw.
            this.statusFlags[0] = os.StatusFlags[0];
            this.statusFlags[1] = os.StatusFlags[1];
            this.statusFlags[2] = os.StatusFlags[2];
            this.statusFlags[3] = os.StatusFlags[3];
            this.statusFlags[4] = os.StatusFlags[4];
            this.statusFlags[5] = os.StatusFlags[5];
            this.statusFlags[6] = os.StatusFlags[6];
            this.statusFlags[7] = os.StatusFlags[7];
        }

        #endregion Constructors

        #region Accessors

        /// <summary>
        /// The timestamp received from the sensor.
        /// </summary>
        public uint Timestamp { get; set; }

        /// <summary>
        /// The current velocity of the sensor.
        /// </summary>
        public Vector3 Velocity { get; set; }

        /// <summary>
        /// An array of the sequence of Status Flags as received from the sensors.        
        /// </summary>
        public bool[] StatusFlags
        {
            get { return this.statusFlags; }
            set { this.statusFlags = value; }
        }

        public bool IsDataReliable
        {
            get { return !StatusFlags[7]; } // Flag M (index 7) is inverted
        }

        #endregion Accessors
    }
}
