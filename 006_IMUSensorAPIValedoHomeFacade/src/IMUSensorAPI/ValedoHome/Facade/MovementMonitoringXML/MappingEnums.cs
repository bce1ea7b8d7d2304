namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MovementMonitoringXML
{
    /// <summary>
    /// elements in <Rule/SensorValues> can be for each sensor separately
    /// </summary>
    public enum PossibleRuleSensorValues
    {
        /// <summary>
        /// value in <Rule/SensorValues/Trunk>
        /// </summary>
        Trunk,
        /// <summary>
        /// value in <Rule/SensorValues/Pelvis>
        /// </summary>
        Pelvis,
        /// <summary>
        /// value in <Rule/SensorValues/Relative>
        /// </summary>
        Relative
    }
}
