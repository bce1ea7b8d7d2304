/*
 * Tracks which connected sensor plays the trunk role and which plays the pelvis role, by
 * identifier, and resolves each role against the controller's current connected list on every
 * read. A role whose stored identifier is no longer connected is given to the first connected
 * sensor not held by the other role, so whichever role is read first picks first. Remove and both
 * role getters lock the instance, so they do not interleave with each other.
 */
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;


namespace Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext
{
    public  class SensorContext : ISensorContext
    {
        internal readonly IController Controller;
        
        public SensorContext(IController controller)
        {
            Controller = controller;
           TrunkSensorId = null;
           PelvisSensorId = null;
        }

        public void Remove(string id)
        {
            lock (this)
            {
                // Only one role is cleared; if both identifiers were equal, only the trunk one is
                // reset.
                if (TrunkSensorId == id)
                    TrunkSensorId = null;
                else if (PelvisSensorId == id)
                    PelvisSensorId = null;
            }
        }

        /// <summary>
        /// Setters are public but getters are private, so outside code can assign a role but can
        /// read it back only through the sensor properties.
        /// </summary>
        public string TrunkSensorId { private get; set; }
        public string PelvisSensorId { private get; set; }

        public ISensor TrunkSensor
        {
            get
            {
                lock (this)
                {
                    // Example: with A and B connected and no identifiers stored, this loop finds
                    // nothing and the next one takes A as trunk; a later PelvisSensor read skips A
                    // and takes B. With only A connected, the pelvis role then stays null.
                    foreach (var s in Controller.ConnectedSensors)
                        if (s.Identifier == TrunkSensorId)
                            return s;


                    //choose any sensor for trunksensor
                    foreach (var s in Controller.ConnectedSensors)
                        if (s.Identifier != PelvisSensorId)
                        {
                            TrunkSensorId = s.Identifier;
                            return s;
                        }
                    
                    //connected sensors is empty
                    return null;
                }

            }
            private set {}
        }

        public ISensor PelvisSensor
        {
            get
            {
                lock (this)
                {
                    foreach (var s in Controller.ConnectedSensors)
                        if (s.Identifier == PelvisSensorId)
                            return s;


                    //choose any sensor for pelvissensor
                    foreach (var s in Controller.ConnectedSensors)
                        if (s.Identifier != TrunkSensorId)
                        {
                            PelvisSensorId = s.Identifier;
                            return s;
                        }

                    //connected sensors is empty
                    return null;
                }

            }
            private set { }
        }

    }

}
