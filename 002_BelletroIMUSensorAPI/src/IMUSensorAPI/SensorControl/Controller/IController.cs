using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using System.Collections.Generic;
namespace Belletro.IMUSensorAPI.SensorControl.Controller
{
    /// <summary>
    /// Failed connections and disconnections pass only the identifier string, not an ISensor, so
    /// handlers should key any per-sensor state by Identifier rather than by object.
    /// OnSensorsDiscovered gets one dictionary per finished discovery, keyed by identifier with
    /// rssi values, so each sensor appears at most once per call. OnDonglePlugStateChanged also
    /// fires at program start, so handlers must not assume a change of state happened; its argument
    /// is the current state. OnSensorFailedToConnect comes only after the automatic retries, not
    /// once per attempt.
    /// </summary>
    public interface IControllerDelegate
    {
        /// <summary> Given the discovered sensors IDs as keys and their rssi as values, Executed upon discovery of new sensors.
        /// This callback method will be called each time a new disovery process has ended
        ///  </summary>
        void OnSensorsDiscovered(Dictionary<string, int> sensorsDiscovered);

        /// <summary> Executed upon connecting to an IMU </summary>
        void OnSensorConnected(ISensor sensor);

        /// <summary> Executed upon connection failure, called after the automatic retiral attempts </summary>
        void OnSensorFailedToConnect(string identifier);

        /// <summary> Executed upon disconnection of an IMU </summary>
        void OnSensorDisconnected(string identifier, int reasonCode, string reason);

        /// <summary> Executed upon receiving a battery low warning of an IMU </summary>
        void OnBatteryLowWarning(ISensor sensor);

        /// <summary> Executed upon receiving a radio low signal warning of an IMU </summary>
        void OnRadioSignalLowWarning(ISensor sensor);

        /// <summary> Executed upon receiving a inactive beacon from an IMU </summary>
        void OnSensorInactive(ISensor sensor);

        /// <summary>  Executed upon receiving a self-test fault from an IMU </summary>
        void OnSelfTestFault(ISensor sensor);
        
        /// <summary>
        /// Callback which gets called not only when dongle is plugged in/out but also at the start of the program
        /// </summary>
        /// <param name="pluggedUnplugged"> True if plugged, false ifnot</param>
        void OnDonglePlugStateChanged(bool pluggedUnplugged);

    }
    ///<summary>
    /// This interface handles the discovery process and connections of the IMU sensors.
    /// </summary>
    public interface IController
    {
        /// <summary> Prepares the Controller for use, the Xsens dongle must be plugged in to successfuly initialize. The constructor will call the Init method by default, so the user will not have to manually call it.</summary>
        void Init();
        /// <summary> True if dongle is currently plugged in </summary>
        bool IsDonglePlugged();
        /// <summary> True if the radio is ready to scan or connect, false while it is occupied </summary>
        bool IsRadioReady();
        /// <summary> Cleans up all allocated memory, the Controller cannot be used after calling this method. </summary>
        void CleanUp();
        /// <summary> Start Bluetooth LE discovery for X-Sens IMU </summary>
        void ScanForSensors();
        /// <summary> Connect to a given MAC address  </summary>
        void ConnectSensor(string identifier);
        /// <summary> Read property of connected sensors, a connected sensor is guaranteed to have a strng identifier  </summary>
        ISensor[] ConnectedSensors { get;}
        /// <summary> True if the IMU with a given serial number is already connected </summary>
        bool IsSensorConnected(string identifier);
        /// <summary> Disconnects the IMU with given serial number </summary>
        /// Dev: This function relays the given string to the core with a call to the correct disconnectFromSensor C function
        void DisconnectSensor(string identifier);
        /// <summary> Disconnects all IMUs </summary>
        void DisconnectAllSensors();
        /// <summary> Enable or disable the automatic new offset on all sensors</summary>
        void EnableRedefAllSensors(bool redef);
        /// <summary> Returns dictionary where key is the used PlatformEnum, value is the corresponding implementation version as string \n
        /// For .NET solutions PlatformEnum.iOS/PlatformEnum.Android returns the underlying native implementation version \n
        /// For .NET solutions PlatformEnum.Nokia returns the .NET assembly version.  \n
        /// VersionHistory (iOS): iOS XSControl 2.4(b22). Version 1.0(b1) is also called 2.0 \n
        /// VersionHistory (Android): Android.v1.16b0_02 Version received from GetSDKVersionName(). Version 1.10b0 is also called 2.0 </summary>
        Dictionary<string, string> getCoreLibPlatformSpecificImplementationVersionNumber();

    }
}
