using System.Collections.Generic;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

namespace Belletro.IMUSensorAPI.Identification
{
    /// <summary>
    /// Subclasses supply the search strategy in IdentifySensor; this base only holds the delegate
    /// and logger they report through.
    /// </summary>
    public abstract class AbstractBaseIdentifier : IIdentifier
    {
        /// <summary>
        /// IIdentifierDelegate calls are used for the sensor that corresponds to the intended movement 
        /// or for error conditions. Don't confuse these delegate calls with NotificationDelegate calls,
        /// which are for sensor connections and low level communication errors.
        /// </summary>
        protected IIdentifierDelegate IdentifierDelegate;

        /// <summary>
        /// Logger instance.
        /// </summary>
        protected readonly ILogger Logger;

        /// <summary>
        /// Takes in an array of sensors and repeatedly tries to detect which one is being shaken.
        /// When it finds the sensor, you get a positive call <see cref="IIdentifierDelegate.OnIMUSensorIdentification"/>.
        /// After doing its job, this class notes the error conditions if there are any.
        /// </summary>
		/// <param name="sensorList">List of sensors that is to be searched for the shaken one.</param>
        public abstract void IdentifySensor(List<ISensor> sensorList);

        /// <summary>
        /// Creates an instance of a sensor identifier that uses a given stragegy to find a sensor.
        /// </summary>
        /// <param name="identifierDelegate">Identifier delegate</param>
        protected AbstractBaseIdentifier(IIdentifierDelegate identifierDelegate, ILogger logger)
        {
            // The delegate field is not readonly, so derived classes may replace it later; Logger
            // stays fixed after construction.
            IdentifierDelegate = identifierDelegate;
            Logger = logger;
        }
    }
}
