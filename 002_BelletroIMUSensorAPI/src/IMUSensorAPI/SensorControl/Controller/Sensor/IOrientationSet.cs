using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    /// <summary>
    /// Represents a set of orientations associated to the same timestamp
    /// </summary>
    public interface IOrientationSet
    {
        /// <summary>
        /// Timestamp associated to the orientations, it uses the the same base as the System's STL clock:
        /// the number of milliseconds that have elapsed since the beginning of the day
        /// It has an uint size wich means it will roll over every ~49.7 days!
        /// </summary>
        uint Timestamp { get; set; }
        /// <summary>
        /// Represents the orientation from Sensor to global frame 
        /// given a Perfect attachment of sensor onto the body, and
        /// assuming red and green LEDs are on the side of the thumb
        /// and forefinger respectively, with the LEDs facing up, and the
        /// local system is aligned with [x = red, y= green, z= up of LEDs).
        /// </summary>
        Quaternion OrientationGlobal { get; set; }
        /// <summary>
        /// Represent the orientation from sensor to body frame, or from imu to limb
        /// </summary>
        Quaternion OrientationBody { get; set; }
        /// <summary>
        /// Index 0: True when mag fault, data is not reliable if true \n
        /// Index 1: False if not main backmic-to-frontmic axis well aligned to gravity (angle between the axis and gravity axis larger than +/-40 deg)/\n
        /// Index 2: True when non-main mag axis has a large magnitude \n
        /// Index 3: True when total field anomaly and recalibration needed \n
        /// Index 4: True when checkBdotCoeff( ) fails on data received from other sensors. Indicates mag field is strongly non-homogeneous and
        /// that heading is unreliable \n
        /// Index 5: True when Acc Fail Detet, data is not reliable if true \n
        /// Index 6: True when checkAlignment( ) fails. Data not reliable if true \n
        /// Index 7: True when checkMaxAwayFromGravity( ) fails. Data not reliable if true
        /// </summary>
        bool[] StatusFlags { get; set; }
        /// <summary>
        /// Data is not reliable if the flags can't be measured and flags are false,
        /// Data is not reliable if the data is not present (i.e. the packet size is not sufficient to hold all status flags)
        /// E.g. For Android, StatusFlags are only sent if the data packet can hold all data =&gt;
        /// So if StatusFlags.Length = 0, then either device has not implemented Xsense core driver
        /// to send the status flags, or the 'CMD_FORBID_DATA_4' command has been called for that
        /// device. (See sendForbiddenHashTable cmd)
        /// </summary>
        bool IsDataReliable { get; }
    }
    /// <summary>
    /// Represents a set of velocities associated to the same timestamp
    /// </summary>
    public interface IVelocitySet
    {
        /// <summary>
        /// Timestamp associated to the velocities, it uses the the same base as the GetTickCount function used in C#
        /// (number of system ticks/ms between the last reboot and the time the packet was sent)
        /// Wraps around every 49.7 days.
        /// </summary>
        uint Timestamp { get; set; }
        /// <summary>
        /// Velocity vector
        /// </summary>
        Vector3 Velocity { get; set; }
        /// <summary>
        /// Index 0: True when mag fault, data is not reliable if true \n
        /// Index 1: False if not main backmic-to-frontmic axis well aligned to gravity (angle between the axis and gravity axis larger than +/-40 deg)/\n
        /// Index 2: True when non-main mag axis has a large magnitude \n
        /// Index 3: True when total field anomaly and recalibration needed \n
        /// Index 4: True when checkBdotCoeff( ) fails on data received from other sensors. Indicates mag field is strongly non-homogeneous and
        /// that heading is unreliable\n
        /// Index 5: True when Acc Fail Detet, data is not reliable if true \n
        /// Index 6: True when checkAlignment( ) fails. Data not reliable if true\n
        /// Index 7: True when checkMaxAwayFromGravity( ) fails. Data not reliable if true
        /// </summary>
        bool[] StatusFlags { get; set; }
        /// <summary>
        /// Data is not reliable if the flags can't be measured and flags are false,
        /// Data is not reliable if the data is not present (i.e. the packet size is not sufficient to hold all status flags)
        /// E.g. For Android, StatusFlags are only sent if the data packet can hold all data =&gt;
        /// So if StatusFlags.Lenght = 0, then either device has not implemented Xsense core driver
        /// to send the status flags, or the 'CMD_FORBID_DATA_4' command has been called for that
        /// device. (See sendForbiddenHashTable cmd)
        /// </summary>
        bool IsDataReliable { get; }
    }
}
