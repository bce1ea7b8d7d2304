/*
 * Connects an Android Java sensor SDK to the C# IController interface, receiving the SDK's
 * callbacks (connect, disconnect, failed connect, scan results) as an AndroidJavaProxy and passing
 * each one on to an IControllerDelegate on its own background thread. Calls into Java such as
 * scan, connect and disconnect are not made directly: they are queued on the shared
 * BackgroundTaskQueue and run by one long-lived loop thread that is attached to the JVM. Each pass
 * of that loop reads movement data from every known sensor and, every few passes, also reads
 * sensor information and the dongle state. A one-second timer compares each sensor's RSSI and
 * battery level with the previous reading to raise low-level warnings. The known-sensor list is
 * rebuilt from the SDK's paired-node list on each connect or disconnect, and is guarded by one
 * static lock shared by the loop, the timer and the callbacks.
 */
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper
{
    /// <summary>
    /// Passing the Java interface name to the AndroidJavaProxy base lets the Java SDK call the
    /// lower-case methods below by name, so their names and parameters must match that interface.
    /// </summary>
    public class AndroidController : AndroidJavaProxy, IController
    {
        /// <summary>
        /// Threshold passed to LowLevelChecker for the RSSI check in PollSensors.
        /// </summary>
        private const int SENSOR_RADIO_VALUE_THRESHOLD = 2;
        /// <summary>
        /// Threshold passed to LowLevelChecker for the battery-level check in PollSensors.
        /// </summary>
        private const int SENSOR_BATTERY_VALUE_THRESHOLD = 10;
        /// <summary>
        /// Pass-counter value at which the background loop reads sensor information and dongle
        /// state in addition to movement data.
        /// </summary>
        private const int RESET_THRESHOLD = 20;

        /// <summary>
        /// Receives every forwarded event; each call is made on a new background thread, so its
        /// handlers can run at the same time as one another.
        /// </summary>
        internal readonly IControllerDelegate ControllerDelegate;
        /// <summary>
        /// Java SDK instance created with this proxy as its callback target; every queued
        /// background task calls into this object.
        /// </summary>
        private readonly AndroidJavaObject _androidSensorNodeSDKObject;
        private AndroidJavaObject _unityActivityInstance;

        /// <summary>
        /// Sensors currently known from the SDK's paired list; rebuilt by GetPairedSensors and read
        /// by the loop, the timer and the public queries under ConnectedSensorsListLock.
        /// </summary>
        private List<ISensor> connectedSensors = new List<ISensor>();
        /// <summary>
        /// Dictionary to cache the SensorInactivityMonitors (one for each sensor)
        /// </summary>
        Dictionary<string, SensorInactivityMonitor> sensorInactivityMonitors = new Dictionary<string, SensorInactivityMonitor>();
        /// <summary>
        /// Lock object to synchronize list access
        /// </summary>
        private static readonly object ConnectedSensorsListLock = new object();
        /// <summary>
        /// Receives all diagnostic output, including exceptions that are caught and not rethrown.
        /// </summary>
        private Belletro.IMUSensorAPI.Infrastructure.Logging.ILogger _logger;
        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread to run PollSensors.
        /// </summary>
        private System.Timers.Timer _checkLowLevelTimer;
        /// <summary>
        /// Last RSSI seen per sensor identifier, so PollSensors can tell whether a low value is
        /// new.
        /// </summary>
        private IDictionary<string, int> mOldRadioSignalStrengthValues;
        /// <summary>
        /// Last battery level seen per sensor identifier, used in the same way as the RSSI map.
        /// </summary>
        private IDictionary<string, int> mOldBatteryLevelValues;
        /// <summary>
        /// Rises by one per loop pass and by one per sensor read; it is reset to 0 when a sensor's
        /// information is refreshed.
        /// </summary>
        private int _iterationCounter;
        /// <summary>
        /// Loop condition for RunBackgroundLoop; CleanUp clears it to end the loop.
        /// </summary>
        internal bool IsRunning;
        /// <summary>
        /// Set once the loop thread is attached to the JVM, so the loop detaches only a thread it
        /// attached.
        /// </summary>
        internal bool IsThreadAttached;
        /// <summary>
        /// Sleep in milliseconds after every loop pass, which is also the most a queued Java call
        /// waits before it runs.
        /// </summary>
        internal int LoopDelay;
        /// <summary>
        /// Cached result of the last successful isDonglePlugged call; stays false until the first
        /// information refresh.
        /// </summary>
        private bool _isDonglePlugged;

        /// <summary>
        /// Creating the Java SDK object registers this proxy for callbacks. It also starts the poll
        /// timer, and then starts the loop thread last, after LoopDelay and IsRunning are set,
        /// because the loop reads both as soon as it begins.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AndroidController(IControllerDelegate controllerDelegate, Belletro.IMUSensorAPI.Infrastructure.Logging.ILogger logger)
            : base("com.com.belletro.AndroidSensorApiCallback")
        {
            this.ControllerDelegate = controllerDelegate;
            this._logger = logger;
            // Hands this proxy to the Java SDK, which is how the on* callbacks below reach C#.
            this._androidSensorNodeSDKObject = new AndroidJavaObject("com.com.belletro.AndroidSensorApi", this);
            this.mOldRadioSignalStrengthValues = new Dictionary<string, int>();
            this.mOldBatteryLevelValues = new Dictionary<string, int>();
            this._checkLowLevelTimer = new System.Timers.Timer(1000);
            this._checkLowLevelTimer.Elapsed += this.OnPollTimerElapsed;
            this._checkLowLevelTimer.Start();
            this.LoopDelay = 20;
            this.IsRunning = true;
            // A background thread does not keep the process alive, so the loop ends with the app
            // even if CleanUp is never called.
            new Thread(this.RunBackgroundLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns two entries: "DotNetCore" with this assembly's version and "JavaSDK" with the
        /// version string reported by a static call on the Java SDK class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Collections.Generic.Dictionary<string, string> getCoreLibPlatformSpecificImplementationVersionNumber()
        {
            var Result = new Dictionary<string, string>();

            Result.Add("DotNetCore", typeof(AndroidController).Assembly.GetName().Version.ToString());

            // get native sdk version
            AndroidJavaClass jsc = new AndroidJavaClass("com.com.belletro.AndroidSensorApi");
            // Static Java call made directly on the calling thread rather than queued, so that
            // thread must be able to make JNI calls.
            string javaSdkVersion = jsc.CallStatic<string>("getSensorNodeSDKVersionNumber");
            Result.Add("JavaSDK", javaSdkVersion);
            return Result;
        }
        #region Controller Delegate Methods

        /// <summary>
        /// Called by the Java SDK when a sensor connects. The sensor list is re-synced first, so a
        /// newly paired device is already there when it is looked up. An identifier that is still
        /// not listed is treated as unwanted: a disconnect is queued and the delegate is not told
        /// of it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void onConnected(string identifier)
        {
            this._logger.Info("[AndroidImpl] Java sensor connected: " + identifier);
            // Re-syncs connectedSensors from the paired list so the search below sees the newly
            // connected device.
            this.GetPairedSensors();
            ISensor sensor = null;
            foreach (ISensor s in this.connectedSensors)
            {
                // The search runs outside the lock, right after GetPairedSensors released it.
                if (s.Identifier.Equals(identifier)) { sensor = s; break; }
            }
            if (sensor == null)
            {
                this._logger.Info("Java sensor connect of: " + identifier + " not connected in appstore. Goto on sensor disconnect.");
                // Only queues the disconnect; the Java call runs on the loop's next pass.
                this.DisconnectSensor(identifier);
                this._logger.Info("Java sensor connect of: " + identifier + " rejected, disconnect requested.");
                return;
            }
            // Runs the delegate on its own thread so the Java callback returns without waiting for
            // user code.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                this.ControllerDelegate.OnSensorConnected(sensor);
            }).Start();

            // Start SensorInactivityMonitor
            this.sensorInactivityMonitors.Add(sensor.Identifier, new SensorInactivityMonitor(sensor, ControllerDelegate, _logger));
        }

        /// <summary>
        /// Called by the Java SDK after a sensor disconnects. It re-syncs the list, so the sensor
        /// is removed if it is no longer paired, then tells the delegate on a background thread and
        /// ends that sensor's inactivity monitor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void onDisconnected(string identifier, int disconnectionReason, string disconnectionReasonString)
        {
            this._logger.Info("Java sensor disconnect of: " + identifier + " disconnectionReason: " + disconnectionReasonString + " code: " + disconnectionReason + " finished.");
            // Removes the sensor from connectedSensors if the SDK no longer lists it as paired, so
            // the loop and poll timer stop reading it.
            this.GetPairedSensors();
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                this.ControllerDelegate.OnSensorDisconnected(identifier, disconnectionReason, disconnectionReasonString);
            }).Start();
            // Stop and delete SensorInactivityMonitor in case of disconnection
            if (this.sensorInactivityMonitors.ContainsKey(identifier))
            {
                // Ends the monitor before removing it, so no monitor is left running without a map
                // entry.
                this.sensorInactivityMonitors[identifier].Terminate();
                this.sensorInactivityMonitors.Remove(identifier);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it only delegates to PollSensors.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void OnPollTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PollSensors();
        }

        /// <summary>
        /// For each sensor, the current reading is checked against the stored one with its
        /// threshold, and the stored value is then overwritten. As a result, each tick compares
        /// with the previous tick's reading, and a sensor seen for the first time has no stored
        /// value yet.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void PollSensors()
        {
            lock (ConnectedSensorsListLock)
            {
                // Holding the lock stops GetPairedSensors from changing the list during the loop;
                // it is the same lock the background loop takes.
                foreach (ISensor sensor in this.connectedSensors)
                {
                    // Check SignalStrength
                    int currentRadioSignalStrengthValue = sensor.Rssi;
                    if (LowLevelChecker.IsLevelLowAndChanged(mOldRadioSignalStrengthValues, sensor.Identifier, currentRadioSignalStrengthValue, SENSOR_RADIO_VALUE_THRESHOLD))
                    {
                        // The foreach variable is new on each iteration, so each warning thread
                        // gets its own sensor, not the last one in the list.
                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            this.ControllerDelegate.OnRadioSignalLowWarning(sensor);
                        }).Start();
                    }
                    // Written after the check, whatever its result, so the next tick compares with
                    // this reading.
                    this.mOldRadioSignalStrengthValues[sensor.Identifier] = currentRadioSignalStrengthValue;

                    // Check batterylevel
                    int currentBatteryLevel = sensor.BatteryLevel;
                    if (LowLevelChecker.IsLevelLowAndChanged(mOldBatteryLevelValues, sensor.Identifier, currentBatteryLevel, SENSOR_BATTERY_VALUE_THRESHOLD))
                    {
                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            this.ControllerDelegate.OnBatteryLowWarning(sensor);
                        }).Start();
                    }
                    // Stored in the same way as the RSSI reading above, so the next tick compares
                    // with this battery level.
                    this.mOldBatteryLevelValues[sensor.Identifier] = currentBatteryLevel;
                }
            }
        }

        /// <summary>
        /// Forwards the failure to the delegate on a background thread; the sensor list is not
        /// touched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void onSensorFailedToConnect(string identifier)
        {
            Thread eventHandler = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                this.ControllerDelegate.OnSensorFailedToConnect(identifier);
            });
            eventHandler.Start();
        }

        /// <summary>
        /// Turns the Java scan-result list into an identifier-to-RSSI map and sends it to the
        /// delegate on a background thread. A null scanResult sends nothing; an empty list sends an
        /// empty map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void onPeripheralDiscovered(AndroidJavaObject scanResult)
        {
            lock (ConnectedSensorsListLock)
            {
                if (scanResult != null)
                {
                    // A new map is built for each callback, so the delegate thread owns it and
                    // later scans cannot change it.
                    Dictionary<string, int> toBeForwardedToDelegateList = new Dictionary<string, int>();
                    // The size is read once; the Java list is assumed not to change during this
                    // loop.
                    for (int i = 0, c = scanResult.Call<int>("size"); i < c; i++)
                    {
                        // loop through devices
                        AndroidJavaObject scanResultEntry = scanResult.Call<AndroidJavaObject>("get", i);
                        string deviceId = scanResultEntry.Call<string>("getId");
                        int deviceRSSIValue = scanResultEntry.Call<int>("getRssi");
                        IdRssiSensorPair intermediateContainer = new IdRssiSensorPair(deviceId, deviceRSSIValue);
                        // Dictionary.Add throws on a repeated identifier, so two entries with the
                        // same id in one scan end the callback with an exception and nothing is
                        // forwarded.
                        toBeForwardedToDelegateList.Add(intermediateContainer.Id, intermediateContainer.Rssi);
                        // Releases this entry's Java reference right away, so long scan lists do
                        // not build up JNI references.
                        scanResultEntry.Dispose();
                    }
                    Thread discoveryEventHandler = new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        this.ControllerDelegate.OnSensorsDiscovered(toBeForwardedToDelegateList);
                    });
                    discoveryEventHandler.Start();
                }
            }
        }
        #endregion

        #region Misc Helper Methods
        /// <summary>
        /// Attaches the current thread to the JVM so AndroidJavaObject calls from it work; it must
        /// run on the thread that will make those calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UnityAndroidThreadPreparation()
        {
            UnityEngine.AndroidJNI.AttachCurrentThread();
            //Call on worker thread to initialize it as a Java thread.
            // https://docs.unity3d.com/ScriptReference/AndroidJNI.AttachCurrentThread.html
            this.IsThreadAttached = true;
        }

        /// <summary>
        /// Take Care Specific: Required to be called on the same thread calling register as j env is per thread instance!
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void RunBackgroundLoop()
        {
            // Each pass runs queued Java calls first, then decides on a refresh, then reads all
            // sensors, so a scan or connect queued by a caller runs before the next data read.
            // Trace with two sensors, starting at 0: each pass adds 3 (one per sensor, one for the
            // pass), giving 3, 6, ... 21. The pass that starts at 21 refreshes; each sensor read
            // resets the counter to 0, and the pass ends at 1. From then on, a refresh happens
            // every 8th pass. With no sensors the counter is never reset, so once it reaches 20
            // the dongle is read on every pass.
            Boolean refreshInformation;
            if (!this.IsThreadAttached)
            {
                // Attaches once before the loop, because every queued task and sensor read below
                // calls Java on this thread.
                this.UnityAndroidThreadPreparation();
            }
            while (this.IsRunning)
            {
                try
                {
                    // Thread Operation on the Background Tasks:
                    // 1. Dequeue and Execute all Scheduled background Tasks
                    this.ExecuteAllScheduledBackgroundTasks();

                    // 2. operations on tasks are now done and we can count on the method result. 
                    refreshInformation = this.IsInformationRefreshDue();

                    // The dongle is read only on refresh passes, so IsRadioReady can lag by that
                    // many passes.
                    if (refreshInformation)
                    {
                        this.ReadIsDonglePlugged();
                    }

                    // Read Data
                    this.ReadDataFromAllSensor(refreshInformation);

                    // Increment Iteration Counter
                    this._iterationCounter++;
                }
                catch (Exception ex) {
                    // Any exception in a pass is logged and the loop goes on; the finally block
                    // still sleeps, so a pass that keeps failing does not spin.
                    this._logger.Info("" + ex.ToString());
                }
                finally { Thread.Sleep(this.LoopDelay); }
            }
            // Reached only after CleanUp clears IsRunning; detaching here pairs with the attach
            // made at the start of the loop.
            if (this.IsThreadAttached)
            {
                UnityEngine.AndroidJNI.DetachCurrentThread();
                this.IsThreadAttached = false;
            }
        }


        /// <summary>
        /// Takes Schedule Tasks of the backgroundTaskQueue und additionally stored in the backgrounTask queu by cll this.BackgroundTaskQueue.Enqueue(new BackgroundTask this.AndroidJavaObject, "java method name", params parameters).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ExecuteAllScheduledBackgroundTasks()
        {
            // Empties the shared static queue completely each pass, including tasks added while it
            // runs, so a steady stream of enqueues can make one pass take longer.
            while (BackgroundTaskQueue.BackgroundTasks.Count > 0)
            {
                IBackgroundTask nextTask = BackgroundTaskQueue.BackgroundTasks.Dequeue();
                try
                {
                    nextTask.Execute();
                }
                catch (Exception)
                {
                    // A failing task is logged and dropped; it is not retried, and the tasks after
                    // it still run.
                    this._logger.Info("Method handler for " + nextTask.GetJavaMethodName() + "() failed, but this is okay. ");
                }
            }
        }

        /// <summary>
        /// True once the counter is at or above RESET_THRESHOLD (20); see the trace in
        /// RunBackgroundLoop for how the counter moves.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Boolean IsInformationRefreshDue()
        {
            return this._iterationCounter >= RESET_THRESHOLD;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadIsDonglePlugged()
        {
            // On any exception the cached _isDonglePlugged keeps its last value.
            try
            {
                this._isDonglePlugged = this._androidSensorNodeSDKObject.Call<Boolean>("isDonglePlugged");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads every sensor under the list lock, so the timer and GetPairedSensors wait until the
        /// whole pass is done.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadDataFromAllSensor(Boolean refreshInformation)
        {
            try
            {
                lock (ConnectedSensorsListLock)
                {
                    foreach (ISensor sensor in this.connectedSensors)
                    {
                        this.ReadDataFromSensor(sensor, refreshInformation);
                    }
                }
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Every sensor gets movement data on each pass; information data is read only on refresh
        /// passes. Resetting the counter here, once per sensor, is what starts the next refresh
        /// cycle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadDataFromSensor(ISensor sensor, Boolean refreshInformation)
        {
            this._iterationCounter++;
            // The as-cast gives null for any sensor that is not an AndroidSensor; GetPairedSensors
            // only adds AndroidSensor instances.
            AndroidSensor aSensor = sensor as AndroidSensor;
            aSensor.FillMovementData();
            if (refreshInformation)
            {
                aSensor.FillInformationData();
                this._iterationCounter = 0;
            }
        }
        #endregion
        #region ComplientApi_ControllerApiMethods
        /// <summary>
        /// Empty: setup happens in the constructor, which already starts the timer and the loop
        /// thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Init() {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean IsDonglePlugged()
        {
            // The dongle state is only available through IsRadioReady, which returns the value
            // cached by the background loop.
            throw new NotImplementedException("!Not implemented for android version. Reason: Dongle doided. Is method out of scope or polled?");
        }

        /// <summary>
        /// Clearing IsRunning ends the loop after its current pass and sleep, and the loop thread
        /// then detaches from the JVM.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CleanUp()
        {
            this.IsRunning = false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean IsRadioReady()
        {
            // Returns the value last cached by ReadIsDonglePlugged; it reads nothing from Java
            // itself.
            return this._isDonglePlugged;
        }
        #endregion

        #region ComplientApi_SensorApi
        /// <summary>
        /// Queues the Java scan call for the loop thread; results come back later through
        /// onPeripheralDiscovered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ScanForSensors()
        {
            this._logger.Info("[AndroidImpl] Call method scan");
            BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(this._androidSensorNodeSDKObject, "scan"));
        }

        /// <summary>
        /// Queues tryConnectDevice; the result arrives later as onConnected or
        /// onSensorFailedToConnect.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ConnectSensor(string id)
        {
            this._logger.Info("[AndroidImpl] Call method tryConnectDevice ( " + id);
            BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(this._androidSensorNodeSDKObject, "tryConnectDevice", id));
        }

        /// <summary>
        /// Checks only the C# list, which changes only when GetPairedSensors runs in a connect or
        /// disconnect callback.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean IsSensorConnected(string identifier)
        {
            lock (ConnectedSensorsListLock)
            {
                foreach (ISensor sensor in this.connectedSensors)
                {
                    if (sensor.Identifier == identifier)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Queues the Java call; the sensor leaves the list only when the resulting onDisconnected
        /// re-syncs it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DisconnectSensor(string identifier)
        {
            this._logger.Info("[AndroidImpl] Call method disconnectDevice ( " + identifier);
            BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(this._androidSensorNodeSDKObject, "disconnectDevice", identifier));
        }

        /// <summary>
        /// Queues one Java call covering all devices; each removal again happens through
        /// onDisconnected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DisconnectAllSensors()
        {
            this._logger.Info("[AndroidImpl] Call method disconnectAllDevices");
            BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(this._androidSensorNodeSDKObject, "disconnectAllDevices"));
        }

        /// <summary>
        /// true selects YAW_ABSOLUTE and false selects YAW_RELATIVE. The scenario is applied to a
        /// snapshot of the current sensors, so sensors added later are not changed by this call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EnableRedefAllSensors(Boolean redef)
        {
            HeadingScenarioEnum mScenario;
            Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor[] sensors = ConnectedSensors;
            AndroidSensor sensor;
            if (redef)
            {
                mScenario = HeadingScenarioEnum.YAW_ABSOLUTE;
            }
            else
            {
                mScenario = HeadingScenarioEnum.YAW_RELATIVE;
            }
            for (int i = 0; i < sensors.Length; ++i)
            {
                sensor = sensors[i] as AndroidSensor;
                if (sensor != null)
                {
                    sensor.HeadingScenario = mScenario;
                }
            }
        }
        #endregion

        #region ComplientApi_Properties

        /// <summary>
        /// The getter copies the list under the lock into a new array, so callers can iterate it
        /// without the lock and without seeing later changes.
        /// </summary>
        public Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor[] ConnectedSensors
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                lock (ConnectedSensorsListLock)
                {
                    Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor[] mSensors = new ISensor[this.connectedSensors.Count];
                    int i = 0;
                    foreach (ISensor sensor in this.connectedSensors)
                    {
                        mSensors[i] = sensor;
                        ++i;
                    }
                    return mSensors;
                }
            }
            // Replaces the list with a copy of the given array, so the caller's array is not
            // shared with the controller.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal set
            {
                this.connectedSensors = new List<ISensor>(value);
            }
        }
        #endregion

        /// <summary>
        /// Returns the first sensor whose Identifier equals the given one, or null. It is called
        /// from GetPairedSensors while the lock is held; the getter takes the same lock again,
        /// which works because Monitor locks are re-entrant on one thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor FindSensorInConnectedSensors(string identifier)
        {
            Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor[] sensors = ConnectedSensors;
            for (int i = 0; i < sensors.Length; ++i)
            {
                if (identifier.Equals(sensors[i].Identifier))
                {
                    return sensors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Makes connectedSensors match the SDK's paired list: unknown addresses are added as new
        /// AndroidSensor objects, and listed sensors no longer paired are removed. Example: list
        /// {A, B} and paired {B, C} gives {B, C}. Returns 0 after a sync, 1 if Java returned no
        /// list (nothing changed), or 2 after an exception, which is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetPairedSensors()
        {
            lock (ConnectedSensorsListLock)
            {
                try
                {
                    Dictionary<string, AndroidJavaObject> connectedDeviceIds = new Dictionary<string, AndroidJavaObject>();
                    AndroidJavaObject pairedDevices = this._androidSensorNodeSDKObject.Call<AndroidJavaObject>("getListOfPairedSensorNodes");
                    if (pairedDevices != null)
                    {
                        int c = pairedDevices.Call<int>("size");
                        for (int i = 0; i < c; i++)
                        {
                            AndroidJavaObject curDev = pairedDevices.Call<AndroidJavaObject>("get", i);
                            string curDevAdd = curDev.Call<string>("getAddress");
                            // A repeated address makes Add throw, so the whole sync ends in the
                            // catch and returns 2 with the list unchanged.
                            connectedDeviceIds.Add(curDevAdd, curDev);
                        }
                        foreach (string deviceId in connectedDeviceIds.Keys)
                        {
                            if (this.FindSensorInConnectedSensors(deviceId) == null)
                            {
                                this.connectedSensors.Add(new AndroidSensor(connectedDeviceIds[deviceId]) { Identifier = deviceId });
                                this._logger.Info("[AndroidImpl] Found device:" + deviceId + ". Are we connected in appstore?");
                            }
                        }
                        // Sensors to remove are collected first and removed afterwards, because
                        // removing from a List while enumerating it with foreach throws.
                        List<ISensor> oldSensors = new List<ISensor>();
                        foreach (ISensor sensor in this.connectedSensors)
                        {
                            bool onlineInCore = false;
                            foreach (string deviceId in connectedDeviceIds.Keys)
                            {
                                if (sensor.Identifier.Equals(deviceId))
                                {
                                    onlineInCore = true;
                                }
                            }
                            if (!onlineInCore) oldSensors.Add(sensor);
                        }
                        foreach (ISensor oldSensor in oldSensors)
                        {
                            this.connectedSensors.Remove(oldSensor);
                            this._logger.Info("[AndroidImpl] Dis Sensor: " + oldSensor.Identifier + " because not online anymore.");
                        }
                        return 0;
                    }
                    return 1;
                }
                catch (Exception e)
                {
                    this._logger.Info("[AndroidImpl] Get paired devices exception: " + e.ToString());
                    return 2;
                }
            }
        }

        /// <summary>
        /// Looks up the paired Java device whose getAddress matches the identifier and returns it,
        /// or null when there is no list, no match, or an exception, which is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AndroidJavaObject GetSensorByIdentifier(string identifier)
        {
            lock (ConnectedSensorsListLock)
            {
                try
                {
                    AndroidJavaObject pairedDevices =
                        this._androidSensorNodeSDKObject.Call<AndroidJavaObject>("getListOfPairedSensorNodes");

                    // For reading out the Sensor list
                    if (pairedDevices != null)
                    {
                        int c = pairedDevices.Call<int>("size");
                        for (int i = 0; i < c; i++)
                        {
                            AndroidJavaObject curDev =
                                pairedDevices.Call<AndroidJavaObject>("get", i);

                            var curDevAdd = curDev.Call<string>("getAddress");
                            if (curDevAdd.Equals(identifier))
                            {
                                return curDev;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    this._logger.Info("[AndroidImpl] Get paired devices exception: " + e.ToString());
                }
            }

            return null;
        }
    }
}
