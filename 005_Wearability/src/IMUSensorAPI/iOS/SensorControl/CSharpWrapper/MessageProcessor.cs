/*
 * Receives messages from the native sensor layer, each a message-type string plus a text payload,
 * and turns each into a typed call on the registered IMessageProcessorDelegate. Native code calls
 * the static PushMessage, which needs a logger already set through SetLogger and forwards to the
 * single, lazily created instance. PropagateEvent strips brackets, quotes and braces from the
 * payload and picks values out with GetValueOfField, which expects comma-separated Name:value
 * pairs. NativeFunctions declares the P/Invoke entry points into the native code linked into the
 * app, used both by the controller and by this callback path.
 */
using System;
// Needed for callback signature
using System.Runtime.InteropServices;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper.MessagesDeserialization;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    /// <summary>
    /// The constants below are the exact strings matched by the switch in PropagateEvent; any other
    /// message type is only logged.
    /// </summary>
    public class MessageProcessor
    {
        /// <summary>
        /// Created on the first GetInstance call and then reused for every later message.
        /// </summary>
        private static MessageProcessor instance;
        
        public const string MSG_RADIO_READY = "SensorAPI.iOS.MessageType.RadioReady";
        public const string MSG_SENSORS_DISCOVERED = "SensorAPI.iOS.MessageType.SensorsDiscovered";
        public const string MSG_SENSOR_CONNECTED = "SensorAPI.iOS.MessageType.SensorConnected";
        public const string MSG_SENSOR_DISCONNECTED = "SensorAPI.iOS.MessageType.SensorDisconnected";
        public const string MSG_SENSOR_FAILED_TO_CONNECT = "SensorAPI.iOS.MessageType.SensorFailedToConnect";
        public const string MSG_SENSOR_BATTERY_LOW = "SensorAPI.iOS.MessageType.SensorBatteryLow";
        public const string MSG_SENSOR_RSSI_LOW = "SensorAPI.iOS.MessageType.SensorRssiLow";
        public const string MSG_SENSOR_INACTIVE = "SensorAPI.iOS.MessageType.SensorInactive";
        public const string MSG_SENSOR_SELFTEST_FAULT = "SensorAPI.iOS.MessageType.SensorSelftestFault";
        
        public string testMsg;

        /// <summary>
        /// Static so that the static PushMessage can check it before touching the instance; it is
        /// set through the instance method SetLogger.
        /// </summary>
        private static ILogger logger;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain the object.
        /// </summary>
        private MessageProcessor() { }

        /// <summary>
        /// Set by the IOSController constructor, and called by PropagateEvent for each known
        /// message type.
        /// </summary>
        public IMessageProcessorDelegate Delegate { get; set; }
        public static MessageProcessor  GetInstance()
        {
            if (instance == null)
                instance = new MessageProcessor();
            return instance;
        }

        public void SetLogger(ILogger alogger)
        {
            logger = alogger;
        }

        //not static because we need to acccess controller
        private void PropagateEvent(string message, string payload)
        {       
            // Removes only the leading and trailing square brackets, then every double quote. For
            // example, [{"SensorId":"A","Rssi":"-60"}] becomes {SensorId:A,Rssi:-60}; the braces
            // are left for each case below to handle.
            payload = payload.Trim(new char[] { '[', ']' });
            payload = payload.Replace("\"", "");
            logger.Info("(MessageProcessor)payload trimmed: " + payload);
            switch (message)
            {
                // Any value other than "1" reports the radio as not ready, including the empty
                // string returned when the field is absent.
                case MSG_RADIO_READY:
                    bool success;
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    string radioReady = GetValueOfField("RadioReady", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_RADIO_READY) RadioReady was not parsed correctly");

                    Delegate.OnRadioReady(radioReady == "1");
                    break;
                case MSG_SENSORS_DISCOVERED:
                    // Splits the list at each closing brace and drops empty pieces. So
                    // {SensorId:A,Rssi:-60},{SensorId:B,Rssi:-72} yields two pieces,
                    // {SensorId:A,Rssi:-60 and ,{SensorId:B,Rssi:-72, one per sensor.
                    string[] payloadArray = payload.Split(new char[] { '}' }, StringSplitOptions.RemoveEmptyEntries);     
                    SensorDiscoveredInfo[] sensorsArray = new SensorDiscoveredInfo[payloadArray.Length];
                    for (int i = 0; i < payloadArray.Length; i++) 
                    {
                        string payloadForOneSensor = payloadArray[i];
                        payloadForOneSensor = payloadArray[i].Replace("{", "");
                        payloadForOneSensor = payloadArray[i].Replace("}", "");

                        // GetValueOfField looks for the name followed by a colon anywhere in the
                        // piece, so a leftover brace or leading comma does not stop the match.
                        string discoveredSensorId = GetValueOfField("SensorId", payloadForOneSensor, out success);
                        if (!success)
                            logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSORS_DISCOVERED) SensorId was not parsed correctly");
   
                        // A missing Rssi yields an empty string, on which Int32.Parse throws
                        // FormatException; a non-numeric value throws the same way.
                        int rssi = Int32.Parse(GetValueOfField("Rssi", payloadForOneSensor, out success));
                        if (!success)
                            logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSORS_DISCOVERED) Rssi was not parsed correctly");

                        sensorsArray[i] = new SensorDiscoveredInfo()
                        {
                            SensorId = discoveredSensorId,
                            Rssi = rssi
                        };
                    }
                    if (Delegate == null)
                    {
                        logger.Info("ERROR (MessageProcessor::PropagateEvent)::MSG_SENSORS_DISCOVERED delegate is null!!!!");
                        break;
                    }
                    Delegate.OnSensorsDiscovered(sensorsArray);                    
                    break;
                // The id is passed on even when parsing failed, in which case it is the empty
                // string.
                case MSG_SENSOR_CONNECTED:                                             
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId0 = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_CONNECTED) SensorId was not parsed correctly");
                    if (Delegate == null)
                    {
                        logger.Info("ERROR (MessageProcessor::PropagateEvent)::MSG_SENSORS_DISCOVERED delegate is null!!!!");
                        break;
                    }
                    Delegate.OnSensorConnected(sensorId0);                    
                    break;
                case MSG_SENSOR_DISCONNECTED:                  
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_DISCONNECTED) SensorId was not parsed correctly");

                    // A missing ErrorMsg gives an empty string, which
                    // IOSController.OnSensorDisconnected reports as a requested disconnect rather
                    // than lost communication. Error text is cut at its first comma or colon.
                    string error = GetValueOfField("ErrorMsg", payload, out success);                                        
                    Delegate.OnSensorDisconnected(sensorId, error);                    
                    break;
                case MSG_SENSOR_FAILED_TO_CONNECT:                    
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId1 = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_FAILED_TO_CONNECT) SensorId was not parsed correctly");

                    string error1 = GetValueOfField("ErrorMsg", payload, out success);
                    Delegate.OnSensorFailedToConnect(sensorId1, error1);
                    break;
                // BatteryLevel must be integer text; Int32.Parse throws on an empty or non-numeric
                // value before the delegate is called.
                case MSG_SENSOR_BATTERY_LOW:                    
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId2 = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_BATTERY_LOW) SensorId was not parsed correctly");

                    string batteryLevelStr = GetValueOfField("BatteryLevel", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_BATTERY_LOW) BatteryLevel was not parsed correctly");

                    Delegate.OnBatteryLowWarning(sensorId2, Int32.Parse(batteryLevelStr));
                    break;                
               // Has the same shape as the battery case, with Rssi parsed as an integer for
               // OnRadioSignalLowWarning.
               case MSG_SENSOR_RSSI_LOW:                    
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId3 = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_RSSI_LOW) SensorId was not parsed correctly");
                    
                    string rssiStr = GetValueOfField("Rssi", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_RSSI_LOW) Rssi was not parsed correctly");
                    
                    Delegate.OnRadioSignalLowWarning(sensorId3, Int32.Parse(rssiStr));
                    break;
                // Each of the three flags is true only when its field text is exactly "1", so a
                // missing field counts as a fault.
                case MSG_SENSOR_SELFTEST_FAULT:                    
                    payload = payload.Replace("{", "");
                    payload = payload.Replace("}", "");
                    
                    string sensorId4 = GetValueOfField("SensorId", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_SELFTEST_FAULT) SensorId was not parsed correctly");
                    
                    string accelerometerOk = GetValueOfField("AccelerometerOk", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_SELFTEST_FAULT) AccelerometerOk was not parsed correctly");
                        
                    string gyrosOk = GetValueOfField("GyrosOk", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_SELFTEST_FAULT) GyrosOk was not parsed correctly");

                    string magnetometerOk = GetValueOfField("MagnetometerOk", payload, out success);
                    if (!success)
                        logger.Info("ERROR (MessageProcessor::PropagateEvent::MSG_SENSOR_SELFTEST_FAULT) MagnetometerOk was not parsed correctly");

                    Delegate.OnSensorSelftestFault(sensorId4, accelerometerOk == "1", gyrosOk == "1", magnetometerOk == "1");
                    break;
                
                default:
                    logger.Info("ERROR (MessageProcessor::PropagateEvent::default) Received unknown type of message: payload= " + payload);
                    break;
            }
        }

        /// <summary>
        /// Finds the first occurrence of the field name plus a colon, cuts that slice at the next
        /// comma, and returns the text between its first and second colons. For example, Rssi in
        /// SensorId:A,Rssi:-60 gives the slice Rssi:-60 and the value -60. Because the search is a
        /// plain substring match, a name that ends another field's name, such as Id within
        /// SensorId, also matches that field. When the name is absent, success is false and the
        /// result is the empty string.
        /// </summary>
        private string GetValueOfField(string field, string theString, out bool success)
        {
            int startIndexOfInstance = theString.IndexOf(field + ":");
            if (startIndexOfInstance == -1)
            {
                success = false;
                return "";
            }
            string potentialInstance = theString.Substring(startIndexOfInstance);
            string instance;
            if (potentialInstance.IndexOf(',') != -1)
                instance = potentialInstance.Split(new char[] { ',' })[0];
            else
                instance = potentialInstance;

            // Index 1 always exists, because the slice starts with the field name followed by a
            // colon.
            string valueStr = instance.Split(new char[] { ':' })[1];                
            success = true;
            return valueStr;
        }

        /// <summary>
        /// Native code reaches this method through the CallbackFunction delegate registered in
        /// IOSController.Init. Mono's ahead-of-time compilation for iOS needs such callbacks to be
        /// static methods carrying this attribute.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFunctions.CallbackFunction))]
        public static void PushMessage(string message, string payload)
        {
            // Throws before any parsing if SetLogger has not run yet, so the IOSController
            // constructor must run before native code sends messages.
            if (logger == null)
                throw new NullLoggerReferenceException();

            logger.Info("(MessageProcessor::PushMessage) message received: " + message);
            logger.Info("(MessageProcessor::PushMessage) payload is: " + payload);
            // Routed to the shared instance because the delegate is held there.
            MessageProcessor.GetInstance().PropagateEvent(message, payload);
        }

        /// <summary>
        /// An empty definition is enough: the toolchain looks for the attribute and its delegate
        /// type, and the constructor stores nothing.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public sealed class MonoPInvokeCallbackAttribute : System.Attribute
        {
            public MonoPInvokeCallbackAttribute(Type t)
            {
            }
        }
    }

    /// <summary>
    /// Each method binds to the exported C function named by its EntryPoint. The "__Internal"
    /// library name means that code is linked into the app itself, and sensor ids are marshalled as
    /// null-terminated LPStr strings.
    /// </summary>
    public class NativeFunctions
    {
        //the callback function signature that the managed code has to define
        //IMPORTANT, marshalling here. Note that all strings are marshalled as UTF-16 strings unless otherwise specified.
        //https://msdn.microsoft.com/en-us/library/eatbt9s1(v=vs.100).aspx
        public delegate void CallbackFunction([MarshalAs(UnmanagedType.LPStr)]string message, [MarshalAs(UnmanagedType.LPStr)] string payload);

        // like extern "C"
        [DllImport("__Internal", EntryPoint = "init")]
        public static extern void init();

        [DllImport("__Internal", EntryPoint = "scanForSensors")]
        public static extern void scanForSensors();

        [DllImport("__Internal", EntryPoint = "connectSensor")]
        public static extern void connectSensor([MarshalAs(UnmanagedType.LPStr)]string uuid);

        [DllImport("__Internal", EntryPoint = "disconnectSensor")]
        public static extern void disconnectSensor([MarshalAs(UnmanagedType.LPStr)]string uuid);

        /// <summary>
        /// Returned by value; the managed struct layout must match the native definition field for
        /// field.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "getOrientation")]
        public static extern OrientationStruct getOrientation([MarshalAs(UnmanagedType.LPStr)]string uuid);

        [DllImport("__Internal", EntryPoint = "getVelocity")]
        public static extern VelocityStruct getVelocity([MarshalAs(UnmanagedType.LPStr)]string uuid);

        [DllImport("__Internal", EntryPoint = "getBatteryLevel")]
        public static extern int getBatteryLevel([MarshalAs(UnmanagedType.LPStr)] string uuid);

        [DllImport("__Internal", EntryPoint = "getRssiLevel")]
        public static extern int getRssiLevel([MarshalAs(UnmanagedType.LPStr)] string uuid);
        
        /// <summary>
        /// StringStruct carries its text in the value field, which is how
        /// getCoreLibPlatformSpecificImplementationVersionNumber reads it.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "getSerialNumber")]
        public static extern StringStruct getSerialNumber([MarshalAs(UnmanagedType.LPStr)]string uuid);

        [DllImport("__Internal", EntryPoint = "setSensorOutputMode")]
        public static extern void setSensorOutputMode([MarshalAs(UnmanagedType.LPStr)]string uuid, int mode);

        [DllImport("__Internal", EntryPoint = "setSensorRedefMode")]
        public static extern void setSensorRedefMode([MarshalAs(UnmanagedType.LPStr)]string uuid, int mode);

        /// <summary>
        /// IOSController.Init passes MessageProcessor.PushMessage here before calling init.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "setMessageCallbackFunction")]
        public static extern void setMessageCallbackFunction(CallbackFunction callback);

        [DllImport("__Internal", EntryPoint = "enterDeepSleep")]
        public static extern void enterDeepSleep([MarshalAs(UnmanagedType.LPStr)]string uuid);

        [DllImport("__Internal", EntryPoint = "setLedState")]
        public static extern void setLedState([MarshalAs(UnmanagedType.LPStr)]string uuid, int state);

        [DllImport("__Internal", EntryPoint = "getXsBleApiVerionNumber")]
        public static extern StringStruct getXsBleApiVerionNumber();

        [DllImport("__Internal", EntryPoint = "getSensorControlObjCVersionNumber")]
        public static extern StringStruct getSensorControlObjCVersionNumber();
    }
}
