namespace Belletro.IMUSensorAPI.SensorControl.Controller.Sensor
{
    /// <summary>
    /// NoInfo is the first member, so default(SelfTestReportEnum) and any uninitialised field read
    /// NoInfo. Each Fail member names one combination of failed subsystems.
    /// </summary>
    public enum SelfTestReportEnum
    {
        /// <summary>
        /// Initial value of each sensor, self test not executed or no report received yet.
        /// </summary>
        NoInfo,
        /// <summary>
        /// Self test: Passed
        /// </summary>
        Passed,
        /// <summary>
        /// Self test Failed: Acc1 or Acc2 sensors too much off, but gyro and mag are ok
        /// </summary>
        AccFail,
        /// <summary>
        /// Self test Failed: Gyr sensor too much off, but Acc and Mag are ok
        /// </summary>
        GyrFail,
        /// <summary>
        /// Self test Failed: Mag sensor too much off, but Acc and Gyr are ok
        /// </summary>
        MagFail,
        /// <summary>
        /// Self test Failed: Acc1 and Acc2 sensors and Gyr sensor too much off, but Mag is ok
        /// </summary>
        AccGyrFail,
        /// <summary>
        /// Self test Failed: Acc1 and Acc2 sensors and Mag sensor too much off, but Gyr is ok
        /// </summary>
        AccMagFail,
        /// <summary>
        /// Self test Failed: Gyr sensor and Mag too much off, but Acc is ok
        /// </summary>
        GyrMagFail,
        /// <summary>
        /// Self test Failed: Acc1, Acc2 sensors, Gyr and Mag sensor all are too much off and fail
        /// </summary>
        AccGyrMagFail
    }
    /// <summary>
    /// Represents the radio shutdown/wakeup blinking pattern of the IMU leds
    /// </summary>
    public enum BlinkingPatternEnum
    {
        /// <summary>
        /// The LEDs of the IMU are turned off
        /// </summary>
        Off,
        /// <summary>
        /// Default pattern, two flashes each 1 second
        /// </summary>
        SlowFlash,
        /// <summary>
        /// Pattern used when the radio detects low RSSI, four flashes each 1/3 of a second
        /// </summary>
        FastFlash,
        /// <summary> Android name of Off (byte 0) </summary>
        None = Off,
        /// <summary> Android name of SlowFlash (byte 1) </summary>
        OneHz = SlowFlash,
        /// <summary> Android name of FastFlash (byte 2) </summary>
        TwoHz = FastFlash,
        /// <summary> iOS name of Off (LED mode 1) </summary>
        OFF = Off,
        /// <summary> iOS name of SlowFlash, the default blinking (LED mode 2) </summary>
        BLINK = SlowFlash,
        /// <summary> iOS: the LEDs of the IMU are steadily on (LED mode 0) </summary>
        ON = 3
    }
    /// <summary>
    /// Represents the different heading reset scenarios for an IMU
    /// </summary>
    public enum HeadingScenarioEnum
    {
        /// <summary>
        /// Uses the mag field and accelerometer for drift compensation (a.k.a. MAHONY)
        /// </summary>
        Redef = 0,
        /// <summary>
        /// Uses no drift compensation
        /// </summary>
        NoRedef = 1,
        /// <summary>
        /// Uses only gyro for orientation determination wich theoretically could drift over time
        /// </summary>
        GyroOnly = 2,
        /// <summary> Android names (byte 0, 1, 2) </summary>
        None = Redef,
        /// <summary>
        /// Arm and Leg are not separate modes. They share values 1 and 2 with NoRedef and GyroOnly.
        /// </summary>
        Arm = NoRedef,
        Leg = GyroOnly,
        /// <summary> Android EnableRedefAllSensors(true / false) </summary>
        YAW_ABSOLUTE = Redef,
        /// <summary>
        /// AndroidController.EnableRedefAllSensors assigns YAW_ABSOLUTE (0) for true and
        /// YAW_RELATIVE (1) for false.
        /// </summary>
        YAW_RELATIVE = NoRedef,
        /// <summary> iOS redef modes (0, 1, 2) </summary>
        SYSTEM_REQUEST = Redef,
        /// <summary>
        /// ALONG_BODY_X_AXIS shares value 1 with NoRedef, and ALONG_MINUS_BODY_X_AXIS shares value
        /// 2 with GyroOnly.
        /// </summary>
        ALONG_BODY_X_AXIS = NoRedef,
        ALONG_MINUS_BODY_X_AXIS = GyroOnly,
        /// <summary> iOS EnableRedefAllSensors(true / false) </summary>
        Heading_YAlignedWithGravity = Redef,
        /// <summary>
        /// Heading_Magnetic shares value 1 with NoRedef and YAW_RELATIVE.
        /// Heading_YAlignedWithGravity shares value 0 with Redef.
        /// </summary>
        Heading_Magnetic = NoRedef
    }
    /// <summary>
    /// Standing is the first member, so a default-initialised PlayerPose reads Standing, not Unset.
    /// </summary>
    public enum PlayerPose
    {
        Standing,
        FourPointKneeling,
        Sitting,
        /// <summary> No particular pose: processed as Standing </summary>
        Free,
        /// <summary> No pose set yet </summary>
        Unset
    }
}
