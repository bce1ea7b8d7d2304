namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    /// <summary>
    /// A unit of work queued for later execution against a Java object.
    /// </summary>
    public interface IBackgroundTask
    {
        /// <summary>
        /// Calls the specified java method of a java class.
        /// </summary>
        void Execute();

        /// <summary>
        /// The name of the java method the task calls.
        /// </summary>
        string GetJavaMethodName();
    }
}
