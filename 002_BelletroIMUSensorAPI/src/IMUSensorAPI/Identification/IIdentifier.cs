/*
 * Contracts for picking one sensor out of a list and reporting it, or a failure reason, to a
 * delegate.
 */
namespace Belletro.IMUSensorAPI.Identification
{
    using System.Collections.Generic;

    using SensorControl.Controller.Sensor;

    public interface IIdentifierDelegate
    {
        void OnIMUSensorIdentification(ISensor sensor);
        void OnIMUSensorIdentificationFailed(string reason);
    }

    public interface IIdentifier
    {
        void IdentifySensor(List<ISensor> sensorList);
    }
}
