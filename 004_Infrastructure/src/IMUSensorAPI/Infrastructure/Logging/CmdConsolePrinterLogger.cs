/*
 * Routes the message-and-parameters Info overload to the shared console printer, placing text
 * either at a caller-given row and column or on the next row of its own count.
 */
using System;

namespace Belletro.IMUSensorAPI.Infrastructure.Logging
{
    public class CmdConsolePrinterLogger : ILogger
    {
        public CmdConsolePrinter consolePrinter = CmdConsolePrinter.Instance;
        private int lineCounter = 0;

        public void Info(string message, params object[] parameters)
        {
            // Two or more arguments are read as row and column; if the first two are not both
            // boxed ints, nothing is printed. In either case the row count stays unchanged.
            if (parameters.Length >= 2)
            {
                // try to print at row, col:
                if (parameters[0] is int && parameters[1] is int)
                    consolePrinter.PrintToConsole((int)parameters[0], (int)parameters[1], message);
            }
            else
            {
                // Without position arguments the message is printed unformatted at column 0 of the
                // next row, so successive calls land on rows 0, 1, 2.
                consolePrinter.PrintToConsole(lineCounter, 0, message);
                lineCounter++;
            }
        }

        public void Warn(string messageFormat, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void Error(string messageFormat, Exception exc, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void TraceStart(string messageFormat, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void TraceStop(string messageFormat, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void Info(string caption, string messageFormat, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void Warn(string caption, string messageFormat, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void Error(string caption, string messageFormat, Exception exc, params object[] parameters)
        {
            throw new NotImplementedException();
        }
    }
}
