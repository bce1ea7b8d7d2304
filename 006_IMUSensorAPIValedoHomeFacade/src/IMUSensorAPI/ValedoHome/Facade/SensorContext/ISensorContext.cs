/*
 * Gives access to the trunk and pelvis sensors; their ids are write-only, so callers assign ids
 * and read back the sensor objects.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext
{
    using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

    using ISensor = Belletro.IMUSensorAPI.SensorControl.Controller.Sensor.ISensor;

    public interface ISensorContext
    {
        void Remove(string id);
        string TrunkSensorId { set; }
        string PelvisSensorId { set; }
        ISensor TrunkSensor { get; }
        ISensor PelvisSensor { get; }
    }
}
