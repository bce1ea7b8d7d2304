/*
 * Names the two body positions a sensor can be placed on: trunk and pelvis.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext
{
    public enum SensorPlacement
    {
        Trunk,
        Pelvis,
    }
}
