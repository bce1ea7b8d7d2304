// Stand-in for the Java sensor library: one entry of the list passed to onPeripheralDiscovered.
namespace com.com.belletro
{
    public class ScanResult
    {
        readonly string m_Id;
        readonly int m_Rssi;

        public ScanResult(string id, int rssi)
        {
            m_Id = id;
            m_Rssi = rssi;
        }

        public string getId()
        {
            return m_Id;
        }

        public int getRssi()
        {
            return m_Rssi;
        }
    }
}
