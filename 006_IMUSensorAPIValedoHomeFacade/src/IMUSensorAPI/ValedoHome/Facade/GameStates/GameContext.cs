/*
 * Drives the sensor side effects of a game state machine. Assigning CurrentState a new value
 * stores it and then runs the one routine for that state, which calls the controller, the movement
 * monitor adapter and the gesture recognizer adapter. Assigning the value already held only logs
 * and returns. The movement session is opened only when entering StartingGame and closed only when
 * entering Idle; the other states only switch monitoring on or off within it.
 */
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.Infrastructure.Logging;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates
{
    /// <summary>
    ///   Context switcher class. Implements the IGameContext interface.
    /// </summary>
    public class GameContext : IGameContext
    {
        private readonly IController controller;
        private readonly IMovementMonitorAdapter movementMonitorAdapter;
        private readonly IGestureRecognizerAdapter squatDetectorAdapter;
        private GameState currentState;
        
        private ILogger logger;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controller">The IController instance.</param>
        public GameContext(IController controller, IMovementMonitorAdapter movementMonitorAdapter, IGestureRecognizerAdapter squatDetectorAdapter, ILogger logger)
        {
            this.controller = controller;
            this.movementMonitorAdapter = movementMonitorAdapter;
            this.squatDetectorAdapter = squatDetectorAdapter;

            // Written to the field, not the property, so SwitchToIdle does not run here, and a
            // later assignment of Idle is ignored as a repeat.
            currentState = GameState.Idle;
            CurrentPose = PlayerPose.Unset;
            this.logger = logger;
        }

        /// <summary>
        /// Gets and sets the current state of the game.
        /// </summary>
        public GameState CurrentState
        {
            get { return currentState; }
            set
            {
                // Logged before the equality check, so repeated assignments of the same state
                // still appear in the log.
                logger.Info("(GameContext::CurrentState) just in with state: " + value);
                if (value == currentState)
                {
                    return;
                }
                
                currentState = value;
                CurrentStateChanged();
            }
        }

        /// <summary>
        /// Gets and sets the current playing pose.
        /// </summary>
        public PlayerPose CurrentPose { get; set; }

        /// <summary>
        /// Method to handle state switching.
        /// </summary>
        private void CurrentStateChanged()
        {
            logger.Info("(GameContext::CurrentStateChanged) just in with state: " + currentState);
            switch (CurrentState)
            {
                case GameState.Idle:
                    SwitchToIdle();
                    break;
                case GameState.PlayingGame:
                    SwitchToPlayingGame();
                    break;
                case GameState.OnPause:
                    SwitchToOnPause();
                    break;
                case GameState.StartingGame:
                    SwitchToStartingGame();
                    break;
                case GameState.RoMCapture:
                    SwitchToRoMCapture();
                    break;
            } 
        }

        /// <summary>
        /// Stops monitoring before closing the session, the reverse of the order
        /// SwitchToStartingGame opens them in. The IsMonitoring check means StopMonitoring is
        /// called only on a running recognizer.
        /// </summary>
        private void SwitchToIdle()
        {
            controller.EnableRedefAllSensors(true);   //QuickFix: sensorconnectivity
            movementMonitorAdapter.StopMonitoring();  
            movementMonitorAdapter.StopSession();
            if (squatDetectorAdapter.IsMonitoring()){  // In idle mode gesture recognizer must be switched off!
                squatDetectorAdapter.StopMonitoring();
            }
        }

        /// <summary>
        /// Starts monitoring but no session, so it relies on the session opened by an earlier
        /// switch to StartingGame. The IsMonitoring check keeps StartMonitoring from being called
        /// on a recognizer that is already running.
        /// </summary>
        private void SwitchToPlayingGame()
        {
            movementMonitorAdapter.StartMonitoring();
            if (!squatDetectorAdapter.IsMonitoring())  // gesture recognizer always must be switched on when switching to playing game! 
            {
                squatDetectorAdapter.StartMonitoring();
            }
        }

        private void SwitchToStartingGame()
        {
            controller.EnableRedefAllSensors(false);  //QuickFix: sensorconnectivity
            movementMonitorAdapter.StartSession();
            movementMonitorAdapter.StartMonitoring();
        }

        /// <summary>
        /// Leaves the session open and the gesture recognizer running, so a later PlayingGame
        /// resumes monitoring in the same session.
        /// </summary>
        private void SwitchToOnPause()
        {
            movementMonitorAdapter.StopMonitoring();
        }

        /// <summary>
        /// Changes only the sensor setting, leaving monitoring and session as the previous routine
        /// left them.
        /// </summary>
        private void SwitchToRoMCapture()
        {
            controller.EnableRedefAllSensors(false);  //QuickFix: sensorconnectivity
        }
    }
}
