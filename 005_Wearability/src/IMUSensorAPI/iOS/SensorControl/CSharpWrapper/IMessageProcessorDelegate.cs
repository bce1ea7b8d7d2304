/*
 * Declares the callback interface that receives radio readiness, sensor discovery, connection,
 * disconnection, battery, signal and self-test events, each keyed by a string sensor id. It also
 * declares three plain structs. OrientationStruct and VelocityStruct each hold one sample: a
 * quaternion (w, x, y, z) or a vector (x, y, z), a UInt32 timestamp and eight int status fields.
 * The native getters return these, and IOSSensor reads them. StringStruct wraps a single string
 * returned by native calls such as getSerialNumber.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    public interface IMessageProcessorDelegate
    {
        void OnRadioReady(bool ready);


        void OnSensorsDiscovered(iOS.SensorControl.CSharpWrapper.MessagesDeserialization.SensorDiscoveredInfo[] discoveredSensors);

        void OnSensorConnected(string sensorId);

        void OnSensorDisconnected(string sensorId, string errorMsg);

        void OnSensorFailedToConnect(string sensorId, string errorMsg);

        void OnBatteryLowWarning(string sensorId, int batteryLevel);

        void OnRadioSignalLowWarning(string sensorId, int rssi);

        void OnSensorSelftestFault(string sensorId, bool accelerometerOk, bool gyrosOk, bool magnetometerOk);
    }

    public struct OrientationStruct
    {
        public float w;
        public float x;
        public float y;
        public float z;
        public UInt32 timestamp;
        
        /// <summary>
        /// IOSSensor copies these eight fields in this order into StatusFlags[0] to [7], and only a
        /// value of exactly 1 becomes true.
        /// </summary>
        public int redefDisabled;
        public int inclinationWarning;
        public int magneticDistortion;
        public int verticalMagneticField;
        public int headingUnreliable;
        public int mfmActive;
        public int clipping;
        public int xkf3Warning;
    }

    public struct StringStruct
    {
        public String value;
    }

    public struct VelocityStruct
    {
        public float x;
        public float y;
        public float z;
        public UInt32 timestamp;
        
        public int redefDisabled;
        public int inclinationWarning;
        public int magneticDistortion;
        public int verticalMagneticField;
        public int headingUnreliable;
        public int mfmActive;
        public int clipping;
        public int xkf3Warning;
    }
}
