/*
 * Enumerates game states: idle, starting, playing, paused and RoM capture.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates
{
    public enum GameState
    {
        Idle,
        PlayingGame,
        OnPause,
        StartingGame,
        RoMCapture
    }

}
