/*
 * Checks DebugLogger's console output format for each level, and checks that TimerAdapter raises
 * Elapsed after Start. The logger test swaps the process-wide Console.Out, so the class sits in a
 * collection with parallelization disabled.
 */
using System;
using System.IO;
using System.Threading;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.Infrastructure.Timers;
using ITimer = Belletro.IMUSensorAPI.Infrastructure.Timers.ITimer;
using Xunit;

namespace Valedo.Tests.Infrastructure
{
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    [Collection("Console")]
    public class LoggingAndTimerTests
    {
        [Fact]
        public void DebugLoggerWritesTheFormattedMessageWithItsLevel()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            // Console.Out is restored in finally, so later tests write to the real console even if
            // logging throws.
            Console.SetOut(output);
            try
            {
                ILogger logger = new DebugLogger();
                logger.Info("{0} sensors connected", 2);
                logger.Warn("battery {0}%", 7);
                logger.Error("calibration failed", new InvalidOperationException("lost sensor"));
            }
            finally
            {
                Console.SetOut(previous);
            }

            var text = output.ToString();
            Assert.Contains("INFO: 2 sensors connected", text);
            Assert.Contains("WARN: battery 7%", text);
            // Error writes the message, a newline, then the exception's type and message.
            Assert.Contains("ERROR: calibration failed\nSystem.InvalidOperationException: lost sensor", text);
        }

        [Fact]
        public void TimerAdapterFiresItsElapsedHandler()
        {
            using (var fired = new ManualResetEventSlim())
            using (ITimer timer = new TimerAdapter { Interval = 20 })
            {
                timer.Elapsed += (sender, e) => fired.Set();
                timer.Start();
                // Waits at most 20 seconds for the first Elapsed; the using blocks dispose both
                // the timer and the event.
                Assert.True(fired.Wait(TimeSpan.FromSeconds(20)));
                timer.Stop();
            }
        }
    }
}
