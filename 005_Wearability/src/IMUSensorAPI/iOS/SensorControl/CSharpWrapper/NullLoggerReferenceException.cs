/*
 * Thrown by MessageProcessor.PushMessage when native messages arrive before SetLogger.
 */
using System;

namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    internal class NullLoggerReferenceException : Exception
    {
        public NullLoggerReferenceException() : base("logger is null")
        {
        }
    }

}
