// Stand-in for the Java sensor library: the simulated sensors behind it, which the host or a test adds, moves and drains.
using System.Collections.Generic;
using System.Linq;

namespace com.com.belletro
{
    public static class SimulatedSensors
    {
        static readonly Dictionary<string, SensorNode> s_Sensors = new Dictionary<string, SensorNode>();

        /// <summary>What isDonglePlugged answers (the phone's Bluetooth radio).</summary>
        public static volatile bool BluetoothOn = true;

        /// <summary>Adds a sensor in range, advertising with the given raw RSSI and battery level (%).</summary>
        public static SensorNode Add(string id, int rssi, int battery)
        {
            var node = new SensorNode(id) { Rssi = rssi, Battery = battery };
            lock (s_Sensors)
                s_Sensors[id] = node;
            return node;
        }

        /// <summary>Removes every simulated sensor.</summary>
        public static void Clear()
        {
            lock (s_Sensors)
                s_Sensors.Clear();
        }

        public static SensorNode Find(string id)
        {
            lock (s_Sensors)
                return s_Sensors.TryGetValue(id, out SensorNode node) ? node : null;
        }

        /// <summary>Sets the orientation (unit quaternion, w first) the sensor reports from now on.</summary>
        public static void SetOrientation(string id, float w, float x, float y, float z)
        {
            Find(id).Orientation = new[] { w, x, y, z };
        }

        /// <summary>Sets the velocity the sensor reports from now on.</summary>
        public static void SetVelocity(string id, float x, float y, float z)
        {
            Find(id).Velocity = new[] { x, y, z };
        }

        public static void SetBattery(string id, int battery)
        {
            Find(id).Battery = battery;
        }

        public static void SetRssi(string id, int rssi)
        {
            Find(id).Rssi = rssi;
        }

        internal static List<SensorNode> All()
        {
            lock (s_Sensors)
                return s_Sensors.Values.ToList();
        }
    }
}
