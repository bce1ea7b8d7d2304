/*
 * Implements every ILogger member as a no-op, so the platform tests can build controllers and the
 * facade without formatting or writing any log output.
 */
using System;
using Belletro.IMUSensorAPI.Infrastructure.Logging;

namespace Valedo.Tests
{
    // The library's logger for the platform tests: the controllers log device payloads that DebugLogger would format.
    sealed class SilentLogger : ILogger
    {
        public void Info(string messageFormat, params object[] parameters) { }
        public void Warn(string messageFormat, params object[] parameters) { }
        public void Error(string messageFormat, Exception exc, params object[] parameters) { }
        public void Info(string caption, string messageFormat, params object[] parameters) { }
        public void Warn(string caption, string messageFormat, params object[] parameters) { }
        public void Error(string caption, string messageFormat, Exception exc, params object[] parameters) { }
        public void TraceStart(string messageFormat, params object[] parameters) { }
        public void TraceStop(string messageFormat, params object[] parameters) { }
    }
}
