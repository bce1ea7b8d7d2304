/*
 * Writes every log call to the console as one line, prefixed with a level label, formatting the
 * message with its parameters and appending any exception's text on a new line.
 */
using System;

namespace Belletro.IMUSensorAPI.Infrastructure.Logging
{
    public class DebugLogger : ILogger
    {
        public void Info(string messageFormat, params object[] parameters)
        {
            // The outer format puts the label second, so Info("x={0}", 5) prints "INFO: x=5".
            Console.WriteLine("{1}: {0}", String.Format(messageFormat, parameters), "INFO");
        }

        public void Warn(string messageFormat, params object[] parameters)
        {
            Console.WriteLine("{1}: {0}", String.Format(messageFormat, parameters), "WARN");
        }

        public void Error(string messageFormat, Exception exc, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                // With no parameters the exception itself fills {0} in the appended line, and also
                // any {0} in the message, since both are formatted together.
                Console.WriteLine("{1}: {0}", String.Format(messageFormat + "\n{0}", exc), "ERROR");
            }
            else
            {
                Console.WriteLine("{1}: {0}", String.Format(messageFormat, parameters) + String.Format("\n{0}", exc), "ERROR");
            }
        }

        public void TraceStart(string messageFormat, params object[] parameters)
        {
            string message;
            // Formatting only when parameters are given lets a message with literal braces pass
            // through unchanged.
            if (parameters.Length > 0)
            {
                message = String.Format(messageFormat, parameters);
            }
            else
            {
                message = messageFormat;
            }
            Console.WriteLine("TRACE-START: " + message);
        }

        public void TraceStop(string messageFormat, params object[] parameters)
        {
            string message;
            if (parameters.Length > 0)
            {
                message = String.Format(messageFormat, parameters);
            }
            else
            {
                message = messageFormat;
            }
            Console.WriteLine("TRACE-STOP: " + message);
        } 

        public void Info(string caption, string messageFormat, params object[] parameters)
        {
            // The caption follows the label with no separator, so caption "Port" gives
            // "INFORMATIONPort - ...".
            Console.WriteLine("INFORMATION" + caption + " - " + String.Format(messageFormat, parameters));
        }

        public void Warn(string caption, string messageFormat, params object[] parameters)
        {
            Console.WriteLine("WARNING" + caption + " - " + String.Format(messageFormat, parameters));
        }

        public void Error(string caption, string messageFormat, Exception exc, params object[] parameters)
        {
            // The exception is appended after the formatted message on its own line, as in the
            // single-message Error overload.
            Console.WriteLine("ERROR" + caption + " - " + String.Format(messageFormat, parameters) + String.Format("\n{0}", exc));
        }
    }
}
