using System;

namespace ValedoHome
{
    [SerializeAll]
    public class SavedSensorData
    {
        private const int MAX_PREFERRED_SENSORS = 2; // We now only store TWO  sensors
        private const int MAX_LASTCONNECTED_SENSORS = 2; // We now only store TWO  sensors
        [SerializeAll]
        public class SensorData
        {
            public SensorData() {}///empty contsructor // seems to be needed by serializer
            public string m_sensorID; // MAC ID // remains for historic data and legacy code reason
            public DateTime m_lastConnectTime;
            public DateTime m_lastDeletionTime;
            public string m_blueToothID; //Serial number
            public SensorData ShallowCopy() {return (SensorData) this.MemberwiseClone(); }
            /// <summary>
            /// Matching uses only the Bluetooth ID and ignores serialNumber. Two empty IDs also
            /// match, so an empty placeholder slot matches any empty Bluetooth ID.
            /// </summary>
            public bool CompareIdentifier(string serialNumber, string bluetoothID) {return (this.m_blueToothID == bluetoothID); }
            /// <summary>
            /// Cleared and placeholder slots hold empty strings, so they count as having no
            /// identifier.
            /// </summary>
            public bool HasIdentifier() {return (!string.IsNullOrEmpty(this.m_blueToothID)); }
            public string GetIdentifier() { return m_blueToothID; } // we return the bluetooth ID as the one and only policy with identification
        }

        private SensorData[] m_preferredSensors; // preferred can only have MAX_PREFERRED_SENSORS , recently used sensors will over-write earlier entries
        private SensorData[] m_lastConnectedSensors; // lastConnected can only have MAX_LASTCONNECTED_SENSORS , lastconnected attempt over-write existing entries

        public SavedSensorData()
        {
            this.InitialiseOrUpgrade();
        }

        /// <summary>
        /// Runs from the constructor. Afterwards every slot in both arrays is non-null, which lets
        /// the other methods dereference entries without null checks. Slots that already exist are
        /// kept, but their deletion time is set to now.
        /// </summary>
        public void InitialiseOrUpgrade()
        {
            if (this.m_preferredSensors == null)
            {
                this.m_preferredSensors = new SensorData[MAX_PREFERRED_SENSORS];
            }
            for (int i = 0; i < MAX_PREFERRED_SENSORS; i++)
            {
                if (this.m_preferredSensors[i] != null)
                {
                    m_preferredSensors[i].m_lastDeletionTime = DateTime.Now; //activating marking last time updated
                    continue;
                }

                // A MinValue connect time is what GetValidIndexToPutSensorIn treats as a free
                // slot.
                this.m_preferredSensors[i] = new SensorData();
                this.m_preferredSensors[i].m_lastConnectTime = DateTime.MinValue; //cannot refer to DateTime.MinValue in the serializable class declaration
                this.m_preferredSensors[i].m_lastDeletionTime = DateTime.MaxValue; //cannot refer to DateTime.MaxValue in the serializable class declaration
                this.m_preferredSensors[i].m_sensorID = string.Empty;
                this.m_preferredSensors[i].m_blueToothID = string.Empty;
            }

            if (this.m_lastConnectedSensors == null)
            {
                this.m_lastConnectedSensors = new SensorData[MAX_LASTCONNECTED_SENSORS];
            }
            for (int i = 0; i < MAX_LASTCONNECTED_SENSORS; i++)
            {
                if (this.m_lastConnectedSensors[i] != null)
                {
                    m_lastConnectedSensors[i].m_lastDeletionTime = DateTime.Now; //activating marking last time updated
                    continue;
                }

                this.m_lastConnectedSensors[i] = new SensorData();
                this.m_lastConnectedSensors[i].m_lastConnectTime = DateTime.MinValue; //cannot refer to DateTime.MinValue in the serializable class declaration
                this.m_lastConnectedSensors[i].m_lastDeletionTime = DateTime.MaxValue; //cannot refer to DateTime.MaxValue in the serializable class declaration
                this.m_lastConnectedSensors[i].m_sensorID = string.Empty;
                this.m_lastConnectedSensors[i].m_blueToothID = string.Empty;
            }
        }

        /// <summary>
        /// Returns true if any entry in connectedSensors has the same Bluetooth ID.
        /// connectedSensors and each of its entries must be non-null.
        /// </summary>
        private bool IsConnected(SensorData sensor, SensorData[] connectedSensors)
        {
            for (int i=0; i<connectedSensors.Length; i++)
            {
                if (sensor.CompareIdentifier(connectedSensors[i].m_sensorID, connectedSensors[i].m_blueToothID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks a slot in this order. First, a slot already holding the same Bluetooth ID, so a
        /// re-remembered sensor keeps its place. Otherwise, the first slot that is free (MinValue
        /// connect time) or whose sensor is not in connectedSensors. Otherwise, slot 1, which is
        /// the last slot only while the array length is 2. Example: slots hold A and B and both are
        /// connected; remembering C finds no match and no free slot, so it returns 1 and B is
        /// replaced.
        /// </summary>
        private int GetValidIndexToPutSensorIn(SensorData[] sensorArray, SensorData sensor, SensorData[] connectedSensors)
        {
            int indexToPutSensorIn = -1;

            foreach (SensorData entry in sensorArray)
            {
                if (entry.CompareIdentifier(sensor.m_sensorID, sensor.m_blueToothID))
                {
                    UnityEngine.Debug.Log("Sensor entry is same: "+entry.CompareIdentifier(sensor.m_sensorID, sensor.m_blueToothID));
                    // If we have remembered this sensor before, put it back in the same location (so it does not get overtake by Recently used etc)
                    UnityEngine.Debug.Log("Compare bluetooth ID from sensor: " + sensor.m_blueToothID + " with entry in list: " + entry.m_blueToothID);
                    UnityEngine.Debug.Log("Compare sensor ID from sensor: " + sensor.m_sensorID + " with entry in list: " + entry.m_sensorID);
                    indexToPutSensorIn = System.Array.IndexOf(sensorArray, entry);
                    UnityEngine.Debug.Log("Valid index: " + indexToPutSensorIn);
                    return indexToPutSensorIn;
                }
            }
            foreach (SensorData entry in sensorArray)
            {
                if (entry.m_lastConnectTime == DateTime.MinValue || IsConnected(entry, connectedSensors) == false)
                { // Take the first empty or not connected entry // Put this one in first free space
                    indexToPutSensorIn = System.Array.IndexOf(sensorArray, entry);
                    break; //exit here means we have a real free space // IMPORTANT
                }
            }

            if (indexToPutSensorIn == -1) //still no available pos >> something has gone horribly wrong
            {
                UnityEngine.Debug.LogError("+_+_+_+_+_+_+_+_+_+_+_+_ SOUND THE ALARM, SOMETHING HAS GONE HORRIBLY WRONG, WE WERE NOT ABLE TO PUT " + sensor.m_blueToothID + " IN THE WHITELIST BECAUSE THERE WAS NO VALID PLACE FOR IT.");
                indexToPutSensorIn = 1; // just put it in the last one
            }

            return indexToPutSensorIn;
        }

        /// <summary>
        /// The passed object replaces whatever was in the slot. It is then stamped with the current
        /// time, and its MaxValue deletion time marks it as not pending deletion.
        /// </summary>
        private void AddToPreferred(SensorData sensor, SensorData[] connectedSensors)
        {
            int indexToPutSensorIn = this.GetValidIndexToPutSensorIn(this.m_preferredSensors, sensor, connectedSensors);
            m_preferredSensors[indexToPutSensorIn] = sensor; //save it //save it //save it

            m_preferredSensors[indexToPutSensorIn].m_lastConnectTime = System.DateTime.Now; //stamp it
            m_preferredSensors[indexToPutSensorIn].m_lastDeletionTime = System.DateTime.MaxValue; // mark as non deletable // not to be used item
        }

        private void AddToLastConnected(SensorData sensor, SensorData[] connectedSensors)
        {
            int indexToPutSensorIn = this.GetValidIndexToPutSensorIn(this.m_lastConnectedSensors, sensor, connectedSensors);
            m_lastConnectedSensors[indexToPutSensorIn] = sensor; //save it //save it //save it

            m_lastConnectedSensors[indexToPutSensorIn].m_lastConnectTime = System.DateTime.Now; //stamp it
            m_lastConnectedSensors[indexToPutSensorIn].m_lastDeletionTime = System.DateTime.MaxValue; // mark as non deletable // not to be used item
        }

        /// <summary>
        /// Matching is by the identifier; the serial number is only stored.
        /// </summary>
        public void RememberSensor(string serialNumber, string identifier, SensorData[] connectedSensors) // new new - preferred sensors uses bluetooth now!
        {
            SensorData sensor = new SensorData();
            sensor.m_sensorID = serialNumber; //for historicdata only
            sensor.m_blueToothID = identifier;

            RememberSensor(sensor, connectedSensors);
        }

        /// <summary>
        /// Returns without storing anything when the sensor is null or both of its IDs are empty.
        /// Each array gets its own shallow copy, so stamping times in one array changes neither the
        /// other array nor the caller's object.
        /// </summary>
        public void RememberSensor(SensorData sensor, SensorData[] connectedSensors) // new version // preferred sensors uses bluetooth now!
        {
            if (sensor == null || ( (string.IsNullOrEmpty(sensor.m_sensorID)) && (string.IsNullOrEmpty(sensor.m_blueToothID))))
            {
                return;
            }
            this.AddToPreferred(sensor.ShallowCopy(), connectedSensors); // If we are using shallow copy - this works OK 
            this.AddToLastConnected(sensor.ShallowCopy(), connectedSensors); // shallow copy here as well
        }

        /// <summary>
        /// Only the first match in each array is cleared. In the preferred array the IDs are
        /// emptied, so that slot no longer matches or counts. In the last-connected array the IDs
        /// are kept: the slot becomes free through its MinValue time, but remembering the same
        /// sensor again still reuses it.
        /// </summary>
        public void ForgetSensor(string serialNumber, string bluetoothID)
        {
            //Remove it from preferred array (by setting it to empty, i.e. min)
            for (int i = 0; i<MAX_PREFERRED_SENSORS; ++i)
            {
                SensorData currPreferredSensorData = this.m_preferredSensors[i];
                if (currPreferredSensorData.CompareIdentifier(serialNumber, bluetoothID))
                {
                    currPreferredSensorData.m_lastConnectTime = System.DateTime.MinValue;
                    currPreferredSensorData.m_lastDeletionTime = System.DateTime.Now; //need last deletion time for it to be flagged as deletable item - shall be deleted if need be - non time swetive thing
                    // we empty the sensortype information such that this is no longer deemed as deleted 
                    currPreferredSensorData.m_sensorID = string.Empty; 
                    currPreferredSensorData.m_blueToothID = string.Empty;
                    break;
                }
            }

            //Remove it from lastConnected array (by setting it to empty, i.e. min)
            for (int i = 0; i < MAX_LASTCONNECTED_SENSORS; ++i)
            {
                SensorData currLastConnectedSensor = this.m_lastConnectedSensors[i];
                if (currLastConnectedSensor.CompareIdentifier(serialNumber, bluetoothID)) {
                    currLastConnectedSensor.m_lastConnectTime = System.DateTime.MinValue;
                    currLastConnectedSensor.m_lastDeletionTime = System.DateTime.Now; //need last deletion time for it to be flagged as deletable item - shall be deleted if need be - non time swetive thing // NOTE::: Here we do not empty the type information
                    break;
                }
            }
        }

        public bool IsPreferredSensor(string serialNumber, string bluetoothID)
        {
            // Rejected up front because empty placeholder slots would otherwise match an empty ID.
            if (string.IsNullOrEmpty(bluetoothID))
            {
                return false;
            }
            for (int i = 0; i < MAX_PREFERRED_SENSORS; ++i)
                if (this.m_preferredSensors[i].CompareIdentifier(serialNumber, bluetoothID)) return true;
            return false;
        }

        /// <summary>
        /// Counts the slots with a non-empty Bluetooth ID, giving 0 to MAX_PREFERRED_SENSORS.
        /// </summary>
        public int NoofPreferredSensors() 
        {
            int amount = 0;
            for (int i = 0; i < MAX_PREFERRED_SENSORS ; ++i) 
            {
                if (this.m_preferredSensors[i].HasIdentifier())
                {
                    amount++;
                }
            }
            return amount;
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by the caller change the saved state.
        /// </summary>
        public SensorData[] GetPreferredSensors()
        {
            return this.m_preferredSensors;
        }

        public SensorData[] GetLastConnectedSensors()
        {
            return this.m_lastConnectedSensors;
        }
    }
}
