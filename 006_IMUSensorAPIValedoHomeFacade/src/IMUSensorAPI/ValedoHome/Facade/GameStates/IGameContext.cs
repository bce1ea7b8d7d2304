/*
 * Holds the current game state and player pose; callers may read and replace both.
 */
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates
{
    public interface IGameContext
    {
        GameState CurrentState { get; set; }
        PlayerPose CurrentPose { get; set; }
    }
}
