namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    public interface IBackgroundTask
    {
        /// <summary>
        /// Calls the specified java method of a java class.
        /// </summary>
        void Execute();
    }
}
