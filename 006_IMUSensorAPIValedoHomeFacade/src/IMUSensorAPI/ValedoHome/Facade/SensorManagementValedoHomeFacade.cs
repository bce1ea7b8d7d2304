/*
 * Fronts the sensor controller for the game: the constructor stores the delegates and logger and
 * builds the sensor role context, and Initialize must run next to start the controller and create
 * the calibrator, movement monitor, gesture, RoM, game-context and MPI adapters. Most public calls
 * then forward to one of those adapters or to the controller. Guarded members throw
 * FacadeNotInitializedException until Initialize has set the flag. The others rely on fields that
 * only Initialize assigns. Trunk and pelvis sensors are resolved through the shared SensorContext,
 * which DisconnectSensor keeps in step with the controller.
 */
using System;
using System.Collections.Generic;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.Calibration;
using Belletro.IMUSensorAPI.GestureRecognition;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.MPI;
using Belletro.IMUSensorAPI.RoM;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using Belletro.IMUSensorAPI.ValedoHome.Facade.MPICalculatorAdapter;
using Belletro.IMUSensorAPI.ValedoHome.Facade.RomProcessorAdapter;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;

using System.Threading;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    public class SensorManagementValedoHomeFacade : ISensorManagementValedoHomeFacade
    {



        /// <summary>
        /// The four delegates are held only so that Initialize can hand them to the adapters it
        /// creates.
        /// </summary>
        private readonly ICalibratorDelegate caldel;
        private readonly IIdentifierDelegate idel;
        private readonly IMovementMonitorDelegate mmdel;
        private readonly IGestureRecognizerDelegate gestdel;



        internal IController controller;
        internal IForwardFlexionCalibratorAdapter Calibrator;
        internal IMovementMonitorAdapter MmonitorAdapter;
        internal IGestureRecognizerAdapter SquatDetectorAdapter;
        /// <summary>
        /// Filled by Initialize with exactly two keys, Trunk and Pelvis; a lookup for any other
        /// placement throws KeyNotFoundException.
        /// </summary>
        internal Dictionary<SensorPlacement, IRoMProcessorAdapter> RomProcessors;
        internal IGameContext GameContext;
        internal readonly ISensorContext SensorContext;
        internal IMPICalculatorAdapter MpiCalculatorAdapter;
        /// <summary>
        /// Set only at the end of Initialize; the guard checks in the public members read it.
        /// </summary>
        private bool isInitialized = false;
        private ILogger logger;

        

        public SensorManagementValedoHomeFacade(IController ctrl, 
                                                ICalibratorDelegate caldel,
                                                IIdentifierDelegate idel,
                                                IMovementMonitorDelegate mmdel, 
                                                IGestureRecognizerDelegate gestdel, ILogger logger)
        {
            this.logger = logger;
            logger.Info("(SensorManagementValedoHomeFacade.ctor) just in");

            this.caldel = caldel;
            this.idel = idel;
            this.mmdel = mmdel;
            this.gestdel = gestdel;
            
            controller = ctrl;
            // The context needs the controller, so the controller must be assigned first; the
            // version query below also calls into it, so ctrl must not be null.
            SensorContext = new Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext.SensorContext(controller);

            var dependingLibs = GetVersionAllDependingLibraries();
            var InfoForDebug = "SensorAPI Libraries Versions:\n";
                
            // Builds one line per library in the form "name v.version" for a single log entry.
            foreach (var lib in dependingLibs.Keys)
                InfoForDebug += lib+ " v." + dependingLibs[lib] + "\n";

            logger.Info(InfoForDebug);
            logger.Info("(SensorManagementValedoHomeFacade.ctor) end of method");
        }


        public string GetVersion()
        {
            return typeof(SensorManagementValedoHomeFacade).Assembly.GetName().Version.ToString();
        }


        public Dictionary<string, string> GetVersionAllDependingLibraries()
        {
            var list = new Dictionary<string, string>();

            // The four fixed entries come from the assemblies that define each listed type, so
            // each reports the version of the assembly that was loaded.
            list.Add("Facade", typeof(SensorManagementValedoHomeFacade).Assembly.GetName().Version.ToString());
            list.Add("Core", typeof(IController).Assembly.GetName().Version.ToString());
            list.Add("KinematicMath", typeof(Quaternion).Assembly.GetName().Version.ToString());
            list.Add("Infrastructure", typeof(ILogger).Assembly.GetName().Version.ToString());

            Dictionary<string, string> impldllsversion= controller.getCoreLibPlatformSpecificImplementationVersionNumber();

            // Keys from the controller must not repeat any fixed name, because Dictionary.Add
            // throws ArgumentException on a duplicate key.
            foreach (var key in impldllsversion.Keys)
                list.Add(key, impldllsversion[key]);

            return list;
        }


        public void Initialize()
        {
            logger.Info("(SensorManagementValedoHomeFacade::Initialize) just in");

            // The controller is started before the adapters are built, and all three adapters
            // share one SensorContext, so they see the same trunk and pelvis assignment. Calling
            // Initialize again replaces every adapter and processor.
            controller.Init();
            Calibrator = new ForwardFlexionCalibratorAdapter(caldel, idel, SensorContext, logger);
            MmonitorAdapter = new MovementMonitorAdapter(mmdel, SensorContext, logger);
            SquatDetectorAdapter = new GestureRecognizerAdapter(gestdel, SensorContext, logger);


            RomProcessors = new Dictionary<SensorPlacement, IRoMProcessorAdapter>();
            //init user RomProcessor settings;
            var trunkRoM = new RoM.RoM()
            {
                Flexion = 60.0f,
                Extension = 10.0f,
                LateralRight = 30.0f,
                LateralLeft = 30.0f,
                AxialRight = 50.0f,
                AxialLeft = 50.0f
            };

            var pelvisRoM = new RoM.RoM()
            {
                Flexion = 20.0f,
                Extension = 20.0f,
                LateralRight = 20.0f,
                LateralLeft = 20.0f,
                AxialRight = 20.0f,
                AxialLeft = 20.0f
            };
            // Each placement gets its own processor whose ClippingRoM is the fixed set of values
            // above.
            RomProcessors.Add(SensorPlacement.Trunk, new RoMProcessorAdapter(new RoMProcessor() { ClippingRoM = trunkRoM }));
            RomProcessors.Add(SensorPlacement.Pelvis, new RoMProcessorAdapter(new RoMProcessor() { ClippingRoM = pelvisRoM }));

            // The game context receives the monitor and gesture adapters built just before it, so
            // this order must be kept.
            GameContext = new GameContext(controller, MmonitorAdapter,SquatDetectorAdapter, logger);
            MpiCalculatorAdapter = new MPICalculatorAdapter.MPICalculatorAdapter(MmonitorAdapter);

            isInitialized = true;

            logger.Info("(SensorManagementValedoHomeFacade::Initialize) Belletro.IMUSensorAPI.ValedoHome.Facade version= " + GetVersion());
            logger.Info("(SensorManagementValedoHomeFacade::Initialize) end of method");
            
        }


        public void CaptureRoM(SensorPlacement placement, RoMPlane romPlane)
        {
            // Starts from the trunk sensor, so a placement outside the two cases keeps it, but the
            // dictionary lookup below still throws for such a placement.
            ISensor sens = TrunkSensor;
            switch(placement)
            {
                case SensorPlacement.Trunk:
                    sens = TrunkSensor;
                    break;
                case SensorPlacement.Pelvis:
                    sens = PelvisSensor;
                    break;
            }

            // Requires a sensor connected for the placement, since its body orientation is read
            // directly.
            RomProcessors[placement].CaptureRoM(romPlane, sens.OrientationSet.OrientationBody);
        }

        public IRoMProcessor GetRomProcessor(SensorPlacement placement)
        {
            // The stored adapter is returned as IRoMProcessor, so callers get the live processor
            // rather than a copy.
            return RomProcessors[placement];
        }

        public Belletro.IMUSensorAPI.RoM.RoM GetRoMForPlacement(SensorPlacement placement)
        {
            return RomProcessors[placement].UserRoM;
        }

        public void SetRoMForPlacement(SensorPlacement placement, RoM.RoM rom)
        {
            // For Trunk the stored RoM always has Extension 10, whatever the caller passed.
            if (placement == SensorPlacement.Trunk)
                rom.Extension = 10.0f;

            RomProcessors[placement].UserRoM = rom;
        }


        public bool IsRadioReady ()
        {
            if (!isInitialized)
            {
                // Logs the failure with an empty exception and then throws; the same pattern
                // guards the next two methods.
                logger.Error("(***ERROR***) (SensorManagementFacadeAndroid::IsRadioReady) IsRadioReady called before initialization ", new Exception(""));
                throw new FacadeNotInitializedException();     
            }
                
                return controller.IsRadioReady();
        }

        public void ScanForSensors()
        {
            if (!isInitialized)
            {
                logger.Error("(***ERROR***) (SensorManagementFacadeAndroid::ScanForSensors) ScanForSensors called before initialization ", new Exception(""));
                throw new FacadeNotInitializedException();
            }
                 controller.ScanForSensors();
        }

        public void ConnectSensor(string sensorId)
        {
            if (!isInitialized)
            {
                logger.Error("(***ERROR***) (SensorManagementFacadeAndroid::ConnectSensor) ConnectSensor called before initialization ", new Exception(""));
                throw new FacadeNotInitializedException();
            }

            // At most two sensors, one per role: when two or more are connected, the request is
            // logged and dropped without an exception. Indexes 0 and 1 in the message are safe
            // because the length is at least 2.
            if (ConnectedSensors.Length >= 2)
            {
                string _inf = "(***WARNING***) (SensorManagementFacadeAndroid::ConnectSensor) Connecting more than 2 sensors is not allowed\n";
                _inf += ConnectedSensors[0].Identifier + " & " + ConnectedSensors[1].Identifier + " already connected";

                logger.Info(_inf);

                return;
            }

            controller.ConnectSensor(sensorId);
        }


        public ISensor[] ConnectedSensors
        {
            get
            {
                if (!isInitialized)
                    throw new FacadeNotInitializedException();

                return controller.ConnectedSensors;
            }
        }


        public ISensor TrunkSensor
        {
            get
            {
                if (!isInitialized)
                    throw new FacadeNotInitializedException();
                return SensorContext.TrunkSensor;
            }
        }

        public ISensor PelvisSensor
        {
            get
            {
                if (!isInitialized)
                    throw new FacadeNotInitializedException();
                return SensorContext.PelvisSensor;
            }
        }

        /// <summary>
        /// Not guarded; the sensor is removed from the controller first and then its role is
        /// cleared, so the next TrunkSensor or PelvisSensor read picks a replacement.
        /// </summary>
        public void DisconnectSensor(string sensorId)
        {
            controller.DisconnectSensor(sensorId);
            SensorContext.Remove(sensorId);
        }

        public void DisconnectAllConnectedSensors()
        {
            // Goes through the guarded ConnectedSensors property, so it throws before Initialize.
            foreach (var sens in ConnectedSensors)
                DisconnectSensor(sens.Identifier);
        }


        /// <summary>
        /// Returns at once; calibration runs on a new thread and this method gives no result or
        /// completion signal.
        /// </summary>
        public void CalibrateSensors( int numOfSecondsForPrecalibration)
        {
            if (!isInitialized)
                throw new FacadeNotInitializedException();

            //create a thread to not blocking the caller
            var calibrationThread = new Thread(() =>
            {
                // The connected list is copied on the worker thread when it runs, not at the
                // moment of the call.
                Calibrator.CalibrateSensors(new List<ISensor>(controller.ConnectedSensors),numOfSecondsForPrecalibration);
            });

            calibrationThread.Start();
        }

        public void ResetNeutralPose()
        {
            // Not guarded and runs on the caller's thread; Calibrator exists only after
            // Initialize.
            Calibrator.ResetNeutralPose(new List<ISensor>(controller.ConnectedSensors));
        }

        
        public void SetGameState(GameState state)
        {
            logger.Info("(SensorManagementValedoHomeFacade::SetGameState) just in with state: " + state);


            // The switch only builds the log text; the state is assigned below even when it is
            // logged as "Unknown state".
            string st = "";
            switch(state) {
                case GameState.Idle:
                    st = "Idle";
                    break;
                case GameState.OnPause:
                    st = "OnPause";
                    break;
                case GameState.PlayingGame:
                    st = "PlayingGame";
                    break;
                case GameState.RoMCapture:
                    st = "RoMCapture";
                    break;
                case GameState.StartingGame:
                    st = "StartingGame";
                    break;
                default:
                    st = "Unknown state";
                    break;
            }
            logger.Info("(SensorManagementValedoHomeFacade::SetGameState) set to: " + st);



            GameContext.CurrentState = state; 
         }




      
        public void SetPlayerPose(PlayerPose playingPose)
        {
            // Free and Standing both use the standing processor; a pose outside the three cases
            // leaves this null, and null is then set on each sensor.
            IPoseOrientationProcessor poseOrientationProcessor = null;

            switch (playingPose)
            {
                case PlayerPose.Free:
                    poseOrientationProcessor = new StandingOrientationProcessor();
                    break;
                case PlayerPose.FourPointKneeling:
                    poseOrientationProcessor = new FourPointKneelingOrientationProcessor();
                    break;
                case PlayerPose.Standing:
                    poseOrientationProcessor = new StandingOrientationProcessor();
                    break;
            }

            // One processor instance is shared by every connected sensor. The pose is recorded in
            // the game context only when at least one sensor is connected.
            foreach (var s in ConnectedSensors)
            {
                s.PoseOrientationProcessor = poseOrientationProcessor;
                GameContext.CurrentPose = playingPose;
            }
        }


        public void SetExerciseCharacteristics(string movementName, 
                                                string submovementName, 
                                                string movementMode, 
                                                int difficulty)
        {
            logger.Info("(SensorManagementValedoHomeFacade::SetExerciseCharacteristics) just in");

            MmonitorAdapter.SetExerciseCharacteristics(movementName,
                                                        submovementName,
                                                        movementMode,
                                                        difficulty);
         }


        public void GetAvailableMpi(out bool accuracyScore, out bool smoothnessScore, out bool isolationScore )
        {
            // The three flags come from the movement monitor adapter for the exercise set by
            // SetExerciseCharacteristics.
            MmonitorAdapter.GetAvailableMpi(out accuracyScore, out smoothnessScore, out isolationScore);
        }


        public Scores GetMovementPerformanceIndices(Point[] userPath, Point[] idealPath)
        {
            // The MPI adapter was built over the movement monitor adapter in Initialize.
            return MpiCalculatorAdapter.CalculateMPIScores(userPath, idealPath);
        }

        public void StartSquatDetection()
        {
            // Start and stop go straight to the gesture adapter that Initialize created with the
            // gesture delegate.
            SquatDetectorAdapter.StartMonitoring();
        }

        public void StopSquatDetection()
        {
            SquatDetectorAdapter.StopMonitoring();
        }
    }  //end of class

    /// <summary>
    /// Thrown by the guarded members with a fixed message when Initialize has not completed.
    /// </summary>
    public class FacadeNotInitializedException : Exception
    {
        public FacadeNotInitializedException() : base("Facade is not initialized")
        {
        }
    }
}
