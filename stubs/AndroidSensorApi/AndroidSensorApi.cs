// Stand-in for the Java sensor library: class com.com.belletro.AndroidSensorApi, created by the Android controller with its callback proxy.
using System.Linq;
using UnityEngine;

namespace com.com.belletro
{
    public class AndroidSensorApi
    {
        public const string JavaClassName = "com.com.belletro.AndroidSensorApi";

        readonly AndroidJavaProxy m_Listener;

        /// <summary>Makes this class reachable through AndroidJavaObject/AndroidJavaClass under its Java name.</summary>
        public static void Register()
        {
            AndroidJavaObject.Register(JavaClassName, typeof(AndroidSensorApi));
        }

        public AndroidSensorApi(AndroidJavaProxy listener)
        {
            m_Listener = listener;
        }

        public static string getSensorNodeSDKVersionNumber()
        {
            return typeof(AndroidSensorApi).Assembly.GetName().Version.ToString();
        }

        public void scan()
        {
            var found = SimulatedSensors.All().Where(s => !s.Connected).Select(s => (object)new ScanResult(s.getAddress(), s.getRssi()));
            m_Listener.Invoke("onPeripheralDiscovered", new object[] { new JavaList(found) });
        }

        public void tryConnectDevice(string address)
        {
            SensorNode node = SimulatedSensors.Find(address);
            if (node == null || node.Connected)
            {
                m_Listener.Invoke("onSensorFailedToConnect", new object[] { address });
                return;
            }
            node.Connected = true;
            m_Listener.Invoke("onConnected", new object[] { address });
        }

        public void disconnectDevice(string address)
        {
            SensorNode node = SimulatedSensors.Find(address);
            if (node == null || !node.Connected)
                return;
            node.Connected = false;
            m_Listener.Invoke("onDisconnected", new object[] { address, 22, "GATT_CONN_TERMINATE_LOCAL_HOST" });
        }

        public void disconnectAllDevices()
        {
            foreach (SensorNode node in SimulatedSensors.All().Where(s => s.Connected))
                disconnectDevice(node.getAddress());
        }

        public bool isDonglePlugged()
        {
            return SimulatedSensors.BluetoothOn;
        }

        public JavaList getListOfPairedSensorNodes()
        {
            return new JavaList(SimulatedSensors.All().Where(s => s.Connected));
        }
    }
}
