/*
 * Implements the iOS controller. It forwards scan, connect, disconnect and orientation requests to
 * native functions, and native events come back to it through the shared MessageProcessor, which
 * the constructor makes it the delegate of. Init must run after construction: it installs
 * MessageProcessor.PushMessage as the native callback and then starts the native layer. A connect
 * event builds an IOSSensor in a locked list and starts a SensorInactivityMonitor for it, and a
 * disconnect event removes both. Each event is then passed on to the IControllerDelegate, with raw
 * sensor ids resolved to ISensor objects where the list holds them.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    /// <summary>
    /// Serves both as the IController used by callers and as the IMessageProcessorDelegate that
    /// MessageProcessor calls with parsed native events.
    /// </summary>
    public class IOSController : IMessageProcessorDelegate, IController
    {
        /// <summary>
        /// Holds the sensors whose connection the native layer reported. OnSensorConnected adds to
        /// it and OnSensorDisconnected removes from it, and the list itself is the lock object for
        /// those changes and for the ConnectedSensors snapshot.
        /// </summary>
        private List<ISensor> connectedSensors;
        /// <summary>
        /// Keyed by sensor identifier: an entry is added on connect and terminated and removed on
        /// disconnect. Dictionary.Add throws ArgumentException if the same id is reported connected
        /// twice without a disconnect in between.
        /// </summary>
        private Dictionary<string, SensorInactivityMonitor> sensorInactivityMonitors;

        /// <summary>
        /// Receives each event after this class has updated its own list and monitors.
        /// </summary>
        protected IControllerDelegate controllerDelegate;

        /// <summary>
        /// Written only by OnRadioSignal's sibling OnRadioReady, so it stays false until the native
        /// layer reports the radio state.
        /// </summary>
        private bool isRadioReady;

        protected ILogger logger;

        /// <summary>
        /// The logger is set on MessageProcessor before this object registers as its delegate,
        /// because PushMessage throws NullLoggerReferenceException while no logger is set.
        /// MessageProcessor has a single shared instance, so constructing another IOSController
        /// replaces this one as the delegate.
        /// </summary>
        public IOSController(IControllerDelegate del, ILogger logger)
        {
            this.logger = logger;
            logger.Info("(IOSController.ctor) just in");

            logger.Info("Acquiring MessageProcessor instance");
            MessageProcessor.GetInstance().SetLogger(logger);
            MessageProcessor.GetInstance().Delegate = this;
            
            this.controllerDelegate = del;
            this.connectedSensors = new List<ISensor>();
            this.sensorInactivityMonitors = new Dictionary<string, SensorInactivityMonitor>();

            logger.Info("(IOSController.ctor) end of method");
        }

        /// <summary>
        /// The callback is registered before native init is called, so messages raised while the
        /// native side starts up already reach MessageProcessor.
        /// </summary>
        public void Init()
        {
            logger.Info("(IOSController.init) just in");
            logger.Info("(IOSController.init) Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper version= " + GetVersion());

            // bind to our internal method so that static function can access local members
            NativeFunctions.setMessageCallbackFunction(MessageProcessor.PushMessage);

            NativeFunctions.init();
            logger.Info("(IOSController.init) endof method");
        }

        /// <summary>
        /// Returns three version strings keyed by component: this assembly's version, plus the text
        /// from two native calls read through their value field.
        /// </summary>
        public Dictionary<string, string> getCoreLibPlatformSpecificImplementationVersionNumber()
        {
            return new Dictionary<string, string>() {
                { "IOSController", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                { "XsBleApi", NativeFunctions.getXsBleApiVerionNumber().value },
                { "SensorControlObjC", NativeFunctions.getSensorControlObjCVersionNumber().value }                
            };
        }        

        public string GetVersion() 
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
        }

        /// <summary>
        /// Only starts the native scan; this class learns of found sensors when MessageProcessor
        /// calls OnSensorsDiscovered.
        /// </summary>
        public void ScanForSensors()
        {
            NativeFunctions.scanForSensors();
        }

        /// <summary>
        /// Does not touch the list; the sensor enters ConnectedSensors only when OnSensorConnected
        /// runs, and a failure arrives through OnSensorFailedToConnect.
        /// </summary>
        public void ConnectSensor(string sensorId)
        {
            NativeFunctions.connectSensor(sensorId);
        }

        /// <summary>
        /// Removal and termination of the inactivity monitor happen later, in OnSensorDisconnected.
        /// </summary>
        public void DisconnectSensor(string sensorId)
        {
            NativeFunctions.disconnectSensor(sensorId);
        }

        /// <summary>
        /// Loops over the snapshot array from ConnectedSensors, so removals made by disconnect
        /// callbacks during the loop cannot disturb the enumeration.
        /// </summary>
        public void DisconnectAllSensors()
        {
            foreach(ISensor connectedSensor in ConnectedSensors)
            {
                DisconnectSensor(connectedSensor.Identifier);
            }
        }

        /// <summary>
        /// Reads the orientation straight from native code by id, with no check against the
        /// connected list.
        /// </summary>
        public OrientationStruct GetOrientation(string sensorId) 
        {
            return NativeFunctions.getOrientation(sensorId);        
        }   

        /// <summary>
        /// Returns a copy taken under the list lock, so callers may enumerate it while sensors
        /// connect or disconnect. The setter discards any value.
        /// </summary>
        public ISensor[] ConnectedSensors 
        {
            get 
            {
                lock (connectedSensors)
                {
                    return connectedSensors.ToArray();
                }
            }                   
            private set
            {

            }
        }

        /// <summary>
        /// True maps to Heading_YAlignedWithGravity and false to Heading_Magnetic, and the value is
        /// set on each connected sensor. The cast holds because OnSensorConnected, the only place
        /// that adds to the list, always adds IOSSensor objects.
        /// </summary>
        public void EnableRedefAllSensors(bool enable)
        {
           HeadingScenarioEnum newRedefMode;
            if (enable)
                newRedefMode = HeadingScenarioEnum.Heading_YAlignedWithGravity;
            else
                newRedefMode = HeadingScenarioEnum.Heading_Magnetic;

            foreach (ISensor sensor in ConnectedSensors)
                ((IOSSensor)sensor).HeadingScenario = newRedefMode;
        }

        /// <summary>
        /// Returns the first connected sensor whose identifier compares equal to sensorId, or null
        /// when none does.
        /// </summary>
        private ISensor getSensor(string sensorId)
        {
            foreach(ISensor sensor in connectedSensors)
            {
                if (sensor.Identifier.CompareTo(sensorId) == 0)
                {
                    return sensor;
                }
            }
            return null;      
        }

        /// <summary>
        /// Uses the same identifier comparison as getSensor, returning true on the first match.
        /// </summary>
        public bool IsSensorConnected(string sensorId)
        {
            foreach (ISensor connectedSensor in connectedSensors)
            {
                if (connectedSensor.Identifier.CompareTo(sensorId) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Always reports true on this platform.
        /// </summary>
        public bool IsDonglePlugged()
        {
            return true;
        }

        public bool IsRadioReady()
        {
            return isRadioReady;
        }

        public void CleanUp() { }

        #region imessageprocessor callback functions  
        /// <summary>
        /// MessageProcessor passes true only when the RadioReady field reads exactly "1".
        /// </summary>
        public void OnRadioReady(bool ready)
        {
            logger.Info("(IOSController.RadioReady) just in. ready=" + ready);

            isRadioReady = ready;
        }
        /// <summary>
        /// Turns the array into a map from sensor id to RSSI before handing it on. For example,
        /// entries A with -60 and B with -72 give keys A and B with those values. Dictionary.Add
        /// throws if one id appears twice in the same message.
        /// </summary>
        public void OnSensorsDiscovered(SensorDiscoveredInfo[] discoveredSensorsArray)
        {                    
            logger.Info("(IOSController::SensorsDiscovered) just in. Received discoveredSensorsArray.Length=" + discoveredSensorsArray.Length);

            Dictionary<string, int> discoveredSensors = new Dictionary<string, int>();
            for (int i = 0; i < discoveredSensorsArray.Length; i++)
            {                
                logger.Info("(IOSController::SensorsDiscovered) Sensor Discovered for sensor[" + i + "]: " + discoveredSensorsArray[i].SensorId + " with (int)discoveredSensors[i].Rssi= " + discoveredSensorsArray[i].Rssi);
                discoveredSensors.Add(discoveredSensorsArray[i].SensorId, discoveredSensorsArray[i].Rssi);
            }            
            controllerDelegate.OnSensorsDiscovered(discoveredSensors);
        }
        /// <summary>
        /// Order matters here: the sensor is added under the lock, then the delegate is notified,
        /// and only then is the inactivity monitor started, for the reasons given below.
        /// </summary>
        public void OnSensorConnected(string sensorId)
        {
            logger.Info("(IOSController::SensorConnected) Just connected: " + sensorId);
            ISensor newSensor = new IOSSensor(sensorId);

            lock (this.connectedSensors) {
                connectedSensors.Add(newSensor);
            }
            logger.Info("(IOSController::SensorConnected) Just ADDED: " + sensorId + " to connected sensors");
            
            // notice the controller delegate because the platform independent layer needs to keep track of which sensors are connected BEFORE it sends commands to set
            // the outputmode, etc...
            controllerDelegate.OnSensorConnected(newSensor);

            // we want the sensor to be activated BEFORE another command like setting params like output mode, etc are sent to it, thats why we do it after the notification to the controller delegate            
            sensorInactivityMonitors.Add(newSensor.Identifier, new SensorInactivityMonitor(newSensor, controllerDelegate, logger));
        }
        /// <summary>
        /// Under the lock, this finds the sensor, stops its data updates, and removes it together
        /// with its monitor; an unknown id is only logged. The delegate is notified in every case,
        /// after the lock is released.
        /// </summary>
        public void OnSensorDisconnected(string sensorId, string errorMsg)
        {
            // Access to the collection connectedSensors is blocked while the entry is erased,
            // otherwise iterating through the sensors elsewhere may throw
            logger.Info("(IOSController::SensorDisconnected)Just disconnected: " + sensorId + " with reason: " + errorMsg);

            lock (this.connectedSensors)
            {
                ISensor sensor = null;
                foreach (ISensor connectedSensor in connectedSensors)
                {
                    if (connectedSensor.Identifier.CompareTo(sensorId) == 0)
                    {
                        sensor = connectedSensor;
                        break;
                    }
                }

                if (sensor != null)
                {
                    ((IOSSensor)sensor).keepUpdatingData = false;
                    connectedSensors.Remove(sensor);
                    logger.Info("(IOSController::SensorConnected) Just REMOVED: " + sensor.Identifier + " from connected sensors");

                    // The key check keeps the indexer from throwing KeyNotFoundException when a
                    // listed sensor has no monitor entry.
                    if (sensorInactivityMonitors.ContainsKey(sensor.Identifier))
                    {
                        sensorInactivityMonitors[sensor.Identifier].Terminate();
                        sensorInactivityMonitors.Remove(sensor.Identifier);
                    }                    
                }                
                else
                {
                    logger.Info("ERROR (IOSController::SensorConnected) did not find " + sensorId + " in connectedSensors");
                }
            }
         
            // errorMsg is an empty string, not null, when the ErrorMsg field was missing. An empty
            // value is reported as SensorCommunicationIsOk, and any other text as
            // SensorCommunicationIsLost.
            if (errorMsg.Length == 0)
                controllerDelegate.OnSensorDisconnected(sensorId, (int)DisconnectErrorCodes.ErrorCode.SensorCommunicationIsOk, "Disconnect method called");
            else
                controllerDelegate.OnSensorDisconnected(sensorId, (int)DisconnectErrorCodes.ErrorCode.SensorCommunicationIsLost, "Disconnect method was NOT called");
        }

      
        /// <summary>
        /// Only the id reaches the delegate; the native error text goes to the log alone.
        /// </summary>
        public void OnSensorFailedToConnect(string sensorId, string errorMsg)
        {
            logger.Info("(IOSController::SensorFailedToConnect)Just failed to connect: " + sensorId + " with reason: " + errorMsg);
            controllerDelegate.OnSensorFailedToConnect(sensorId);
        }

        /// <summary>
        /// Resolves the id to its ISensor so the delegate receives the object, stopping at the
        /// first match. An id not in the list is only logged.
        /// </summary>
        public void OnBatteryLowWarning(string sensorId, int batteryLevel)
        {
            logger.Info("(IOSController::SensorBatteryLow) received SensorBatteryLow for: " + sensorId);
            foreach (ISensor sensor in connectedSensors) {
                if (sensor.Identifier.CompareTo(sensorId) == 0)
                {
                    controllerDelegate.OnBatteryLowWarning(sensor);
                    return;
                }
            }
            logger.Info("(IOSController::SensorBatteryLow) ERROR: something went wrong, did not find: " + sensorId + "in the connectedSensors list");
        }

        /// <summary>
        /// Does the same lookup as OnBatteryLowWarning and reports the matched sensor to the
        /// delegate.
        /// </summary>
        public void OnRadioSignalLowWarning(string sensorId, int rssi)
        {
            logger.Info("(IOSController::OnRadioSignalLowWarning) received OnRadioSignalLowWarning for: " + sensorId);
            foreach (ISensor sensor in connectedSensors)
            {
                if (sensor.Identifier.CompareTo(sensorId) == 0)
                {
                    controllerDelegate.OnRadioSignalLowWarning(sensor);
                    return;
                }
            }
            logger.Info("(IOSController::OnRadioSignalLowWarning) ERROR: something went wrong, did not find: " + sensorId + "in the connectedSensors list");
        }

        public void OnSensorSelftestFault(string sensorId, bool accelerometerOk, bool gyrosOk, bool magnetometerOk)
        { 
        }
        #endregion
    }
}
