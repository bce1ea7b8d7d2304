using System;
using System.Linq;
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    public class XSensOrientationSet : IOrientationSet
    {
        /// <summary>
        /// Eight flags as received from the sensor. Index 7 is the inverted flag that
        /// IsDataReliable reads.
        /// </summary>
        private bool[] statusFlags = new bool[8];

        #region Constructors

        /// <summary>
        /// Creates an orientation set.
        /// </summary>
        public XSensOrientationSet()
        {
            OrientationGlobal = new Quaternion();
            OrientationBody = new Quaternion();
            statusFlags = new bool[8];
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="os"></param>
        public XSensOrientationSet(IOrientationSet os)
        {
            // Locks on the source so that code which also locks it cannot change it midway through
            // the copy. The quaternions are rebuilt through the Quaternion constructor rather than
            // shared.
            lock(os)
            {
                OrientationGlobal = new Quaternion(os.OrientationGlobal);
                OrientationBody = new Quaternion(os.OrientationBody);
                // Flags go element by element into this instance's own array. A source with fewer
                // than eight flags makes this throw.
                statusFlags[0] = os.StatusFlags[0];
                statusFlags[1] = os.StatusFlags[1];
                statusFlags[2] = os.StatusFlags[2];
                statusFlags[3] = os.StatusFlags[3];
                statusFlags[4] = os.StatusFlags[4];
                statusFlags[5] = os.StatusFlags[5];
                statusFlags[6] = os.StatusFlags[6];
                statusFlags[7] = os.StatusFlags[7];
                Timestamp = os.Timestamp;
            }
        }

        #endregion Constructors

        #region Accessors

        /// <summary>
        /// The timestamp received from the sensor.
        /// </summary>
        public uint Timestamp { get; set; }

        /// <summary>
        /// The current orientation of the sensor in global space.
        /// </summary>
        public Quaternion OrientationGlobal { get; set; }

        /// <summary>
        /// The current orientation of the sensor in body space.
        /// </summary>
        public Quaternion OrientationBody { get; set; }

        /// <summary>
        /// An array of the sequence of Status Flags as received from the sensors.        
        /// </summary>
        public bool[] StatusFlags
        {
            get { return this.statusFlags; }
            // The setter keeps the caller's array itself, so later changes to it show here. An
            // array shorter than eight makes IsDataReliable throw.
            set { this.statusFlags = value; }
        }

        public bool IsDataReliable
        {
            get { return !StatusFlags[7]; } // Flag M (index 7) is inverted
        }

        public override string ToString()
        {
            // StatusFlags prints as the array type name, not as its contents.
            return string.Format("[XSensOrientationSet: Timestamp={0}, OrientationGlobal={1}, OrientationBody={2}, StatusFlags={3}, IsDataReliable={4}]", Timestamp, OrientationGlobal, OrientationBody, StatusFlags, IsDataReliable);
        }

        #endregion Accessors
    }
}
