// Stand-in for the Java sensor library: a sensor node object, as getListOfPairedSensorNodes returns it.
using System;
using System.Diagnostics;

namespace com.com.belletro
{
    public class SensorNode
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        readonly string m_Address;
        internal volatile bool Connected;
        internal volatile int Rssi;
        internal volatile int Battery;
        internal volatile float[] Orientation = { 1f, 0f, 0f, 0f };
        internal volatile float[] Velocity = { 0f, 0f, 0f };
        volatile bool m_Orientations = true;
        volatile bool m_Velocities;
        volatile byte m_HeadingScenario;
        volatile byte m_BlinkingPattern;

        internal SensorNode(string address)
        {
            m_Address = address;
        }

        public string getAddress() { return m_Address; }
        public string getBluetoothAddress() { return m_Address; }
        public int getRssi() { return Rssi; }
        public int getBatteryLevel() { return Battery; }
        public string getLocalName() { return "Sensor " + m_Address; }
        public string getFirmwareVersion() { return "1.0.0"; }
        public string getPartNumber() { return "SIM-" + m_Address.Replace(":", ""); }
        public int getSelfTestFlags() { return 0; }

        public byte getHeadingScenario() { return m_HeadingScenario; }
        public void setHeadingScenario(byte scenario) { m_HeadingScenario = scenario; }
        public byte getBlinkingPattern() { return m_BlinkingPattern; }
        public void setBlinkingPattern(byte pattern) { m_BlinkingPattern = pattern; }

        public bool isBroadcastingOrientations() { return m_Orientations; }
        public bool isBroadcastingVelocities() { return m_Velocities; }
        public void enableOrientations(bool enable) { m_Orientations = enable; }
        public void enableVelocities(bool enable) { m_Velocities = enable; }

        /// <summary>x, y, z, w as floats, a 24-bit millisecond timestamp, a status byte.</summary>
        public byte[] getLatestQuaternions()
        {
            float[] q = Orientation;
            return Sample(20, q[1], q[2], q[3], q[0]);
        }

        /// <summary>x, y, z as floats, a 24-bit millisecond timestamp, a status byte.</summary>
        public byte[] getLatestVelocities()
        {
            float[] v = Velocity;
            return Sample(16, v[0], v[1], v[2]);
        }

        static byte[] Sample(int length, params float[] values)
        {
            var data = new byte[length];
            for (int i = 0; i < values.Length; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(values[i]), 0, data, 4 * i, 4);
            uint ms = (uint)s_Clock.ElapsedMilliseconds;
            int at = 4 * values.Length;
            data[at] = (byte)ms;
            data[at + 1] = (byte)(ms >> 8);
            data[at + 2] = (byte)(ms >> 16);
            return data; // status byte 0: no filter warning
        }
    }
}
