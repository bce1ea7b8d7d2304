using System.Collections.Generic;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

namespace Belletro.IMUSensorAPI.SensorControl.Controller
{
    /// <summary>
    /// Implementation of the IController interface
    /// </summary>
    public abstract class AbstractBaseController : IController
    {
        /// <summary>
        /// Base for controllers: every IController member is abstract, and this class only holds
        /// the delegate and the logger. Unlike the logger, the delegate field is not readonly, so a
        /// subclass may reassign it after construction.
        /// </summary>
        protected IControllerDelegate controllerDelegate;

        /// <summary>
        /// Logger instance passed from the api adapter to be able to use the logging from the 'application' level within core library
        /// </summary>
        protected readonly ILogger logger;

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.Init()"/>
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.IsDonglePlugged()"/>
        /// </summary>
        /// <returns></returns>
        public abstract bool IsDonglePlugged();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.IsRadioReady()"/>
        /// </summary>
        /// <returns></returns>
        public abstract bool IsRadioReady();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.ScanForSensors()"/>
        /// </summary>
        public abstract void ScanForSensors();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.ConnectSensor(string)"/>
        /// </summary>
        /// <param name="sensorIdentifier"></param>
        public abstract void ConnectSensor(string sensorIdentifier);

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.IsSensorConnected(string)"/>
        /// </summary>
        /// <param name="identifier"></param>
        public abstract bool IsSensorConnected(string identifier);

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.ConnectedSensors"/>
        /// </summary>
        public abstract ISensor[] ConnectedSensors { get; }

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.DisconnectSensor(string)"/>
        /// </summary>
        /// <param name="sensorIdentifier"></param>
        public abstract void DisconnectSensor(string sensorIdentifier);

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.DisconnectAllSensors()"/>
        /// </summary>
        public abstract void DisconnectAllSensors();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.EnableRedefAllSensors(bool)"/>
        /// </summary>
        public abstract void EnableRedefAllSensors(bool redef);
        
        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.CleanUp()"/>
        /// </summary>
        public abstract void CleanUp();

        /// <summary>
        /// <see cref="Belletro.IMUSensorAPI.SensorControl.IController.getCoreLibPlatformSpecificImplementationVersionNumber()"/>
        /// </summary>
        public abstract Dictionary<string, string> getCoreLibPlatformSpecificImplementationVersionNumber();

        /// <summary>
        /// Constructor for AbstractBaseController with ILogger parameter
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="controllerDelegate"></param>
        protected AbstractBaseController(IControllerDelegate controllerDelegate, ILogger logger)
        {
            // This is the only constructor, so every subclass must supply a delegate and a logger.
            // Both references are stored as passed, with no null check here; a null one surfaces
            // only when a subclass uses it.
            this.controllerDelegate = controllerDelegate;
            this.logger = logger;
        }
    }
}
