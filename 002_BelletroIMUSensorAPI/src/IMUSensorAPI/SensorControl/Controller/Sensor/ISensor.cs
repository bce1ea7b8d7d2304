using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    /// <summary>
    /// This interface handles an individual IMU sensor.
    /// </summary>
    public interface ISensor
    {
        /// <summary>  Unique identifier of IMU, unique per sensor </summary>
         string Identifier { get; }
        /// <summary> Orientation set associated with the latest block of data (timestamp + orientation values): \n
        /// To update OrientationSet automatically, set BroadcastOrientation to true. Note: Only used internally by the corelibs. For application usage, don't change this property </summary>
         IOrientationSet OrientationSet { get; set; }
        /// <summary> Velocity set associated with the latest block of data (timestamp + velocity values)\n
        /// To update VelocitySet automatically, set BroadcastVelocity to true. Note: Only used internally by the corelibs. For application usage, don't change this property </summary>
         IVelocitySet VelocitySet { get; set; }
        /// <summary> Angular velocity set associated with the latest block of data (timestamp + angular velocity values) \n
        /// Note: set BroadcastVelocity to true if you want to use the velocities (to update VelocitySet automatically too) </summary>
         IVelocitySet AngularVelocitySet { get; }
        /// <summary> True if axial rotation is allowed (definition: Rotation of the sensor around its own +/- x-axis) \n
        /// Default value is true. Useful to filter out axial rotation of the sensor for some applications </summary>
         bool AllowAxialRotation { get; set; }
        /// <summary> Returns the differential orientation from the current sensor to the one passed as an argument
        /// Warning: Use it when the sensors have the same orientation i.e. Same HeadingScenario Enumeration \n. If you use a sensor set in GyroOnly and another one in Redef, the measures will not be relevant, thus legacy process will be used automatically as a safeguard. </summary> 
         Quaternion DifferentialOrientation(ISensor otherSensor);
        /// <summary> Start/stop the reception of orientation vectors for each measurement cycle (an orientation set is associated to a timestamp) \n
        /// True = on, start automatic update of the OrientationSet property \n
        /// False = off, stop automatic update of the OrientationSet property. Beware that the last orientation data vectors received remain in OrientationSet </summary>
         bool BroadcastOrientation { get; set; }
        /// <summary> Start/stop the reception of velocity vectors for each measurement cycle (a velocity set is associated to a timestamp) \n 
        /// True = on, start automatic update of the VelocitySet (and AngularVelocitySet if available) property; \n
        /// False = off, stop automatic update of the VelocitySet property. Beware that the last velocity data vectors received remain in VelocitySet and AngularVelocitySet. </summary>
         bool BroadcastVelocity { get; set; }
        /// <summary> Serial number </summary>
         string SerialNumber { get; set; }
        /// <summary> Battery level in percentage: [0, 100]. \n
        /// (0% break down voltage 3600mV, 100% 5V); Automatic period of 5 seconds. </summary>
         int BatteryLevel { get; set; }
        /// <summary> Firmware version </summary>
         string FirmwareVersion { get; set; }
         /// <summary> Local name that will identify the IMU in the Bluetooth / BTLE mode </summary>
         string LocalName { get; set; }
        /// <summary> On powering up, internal IMUSensor processes (initial calibration) will be run, test results will be provided in SelfTestReport property. You can also issue this command at any time to receive the results again. If you are interested in getting the test result, this property must be set to true. It will alway report the last result, NoInfo will signify that the selftest is currently running. </summary>
         bool SelfTestReport { get; set; }
        /// <summary> Radio signal strength indicator also known as Received signal level. </summary>
         int Rssi { get; set; }
        /// <summary> Change picoNET local name of this sensor </summary>
        /// <param name="localname"> New radio name </param>   
         void ChangeLocalName(string localname);
        /// <summary> Makes and IMU beacon in a short blinking pattern to signify it is on, yet in standby </summary>
         BlinkingPatternEnum BlinkingPattern { get; set; }
        /// <summary> Changes Heading scenario for exercises without absolute heading/active magnetometry </summary>
         HeadingScenarioEnum HeadingScenario { get; set; }
        /// <summary> Optimal Sensor to Body Orientation Quaternion </summary>
        Quaternion QSensorToBody { get; set; }
        /// <summary> Optimal exercise dependant rotation to be applied on z-axis of sensor, e.g. rotation from body to visual frame in an exercise. </summary>
        Quaternion QFaceToScreen { get; set; }
        /// <summary> Optimal Orientation of the body in relation to the y-axis of the IMU. </summary>
        Quaternion QPoseRotation { get; set; }
        /// <summary> Sets the PoseOrientationProcessor, in particular the rotation of the body (axial rotation, player standing, kneeling or sitting down). This change of frame is processed within the XSControl CoreLib once set. </summary>
        IPoseOrientationProcessor PoseOrientationProcessor { get; set; }
        /// <summary> Puts this sensor into deep sleep mode, the current can not be waken up via BLE only with a call to LEGAnalyzer `wakeUpSensor` XSControl Core Function or by power cycling the device</summary>
         void EnterDeepSleep();
    }

    /// <summary>
    /// Represents a x-sense wearable motion tracking sensor device.
    /// 
    /// The <see cref="IXSensSensor"/> has all members systematically defined in <see cref="ISensor"/>.
    /// Additionally it provides methods to switch the MTw date rate between high (MTw default broadcast 
    /// modus) and low (MTBluetooth default broadcast modus) speed. 
    /// </summary>
    public interface IXSensSensor : ISensor
    {
        /// <summary>
        /// This function is used the sensor transfer orientation and velocity data over a fast channel an thus over low bandwidth. 
        /// This funtion can only be used in Connected mode. When the sensor modus is switch to Broadcast(hs) it also means that accelero and gyro type is a MTWDeviceType.device_mtw_1_0_accelero_and_gyro_3ms_period. 
        /// Coordinating all the MTWDeviceType and the DeviceSpeed setting is unfinished.
        /// 
        /// </summary>
        void setHighSpeedDataTransfer();

        /// <summary>
        /// This fuction causes the sensor to transmit the orientation and spped data over a low speed channel (small bandwidth). 
        /// This funtion can only be used in Connected mode. When the sensor modus is switch to Broadcast(ls) it also means that the accelero and gyro type is a MTWDeviceType.device_mtw_accelero_and_gyro_10ms_period. 
        /// Coordinating all the MTWDeviceType and the DeviceSpeed setting is unfinished.
        /// </summary>
        void setLowSpeedDataTransfer();
    }
}
