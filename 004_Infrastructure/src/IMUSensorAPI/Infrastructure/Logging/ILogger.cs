using System;

namespace Belletro.IMUSensorAPI.Infrastructure.Logging
{
    public interface ILogger
    {
        ///------------------------------------------------------------
        /// $summary:
        /// Log an Info value
        ///------------------------------------------------------------
        void Info(string messageFormat, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Log a Warning value
        ///------------------------------------------------------------
        void Warn(string messageFormat, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Log an Error value
        ///------------------------------------------------------------
        void Error(string messageFormat, Exception exc, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Sometimes a title must be used to display a small text box. This allows for richer GUI feedback to the user.
        ///------------------------------------------------------------
        void Info(string caption, string messageFormat, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Sometimes a title must be used to display a small text box. This allows for richer GUI feedback to the user.
        ///------------------------------------------------------------
        void Warn(string caption, string messageFormat, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Sometimes a title must be used to display a small text box. This allows for richer GUI feedback to the user.
        ///------------------------------------------------------------
        void Error(string caption, string messageFormat, Exception exc, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Log Entry point of a process.
        ///------------------------------------------------------------
        void TraceStart(string messageFormat, params object[] parameters);

        ///------------------------------------------------------------
        /// $summary:
        /// Log exit point of a process.
        ///------------------------------------------------------------
        void TraceStop(string messageFormat, params object[] parameters);
    }
}
