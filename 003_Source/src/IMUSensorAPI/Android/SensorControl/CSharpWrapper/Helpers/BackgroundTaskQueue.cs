using System.Collections.Generic;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    /// <summary>
    /// Shared by every sensor in the process; Queue&lt;T&gt; does no locking of its own.
    /// </summary>
    public class BackgroundTaskQueue
    {
        /// <summary>
        /// The background tasks to execute. Implemented FIFO mechanism (first in - first out).
        /// </summary>
        public static Queue<IBackgroundTask> BackgroundTasks = new Queue<IBackgroundTask>();
    }
}
