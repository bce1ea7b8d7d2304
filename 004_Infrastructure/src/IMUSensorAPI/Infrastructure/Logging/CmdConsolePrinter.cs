/*
 * Provides one shared CmdConsolePrinter, created lazily on first read of Instance; the private
 * constructor keeps other code from making more, and it implements the row-and-column printing
 * interface.
 */
namespace Belletro.IMUSensorAPI.Infrastructure.Logging
{
    interface IConsolePrinter
    {
        void PrintToConsole(int row, int col, string str);
    }

    public class CmdConsolePrinter : IConsolePrinter
    {
        private static CmdConsolePrinter cPrinter;
        public static CmdConsolePrinter Instance
        {
            get
            {
                if (cPrinter == null)
                    cPrinter = new CmdConsolePrinter();
                return cPrinter;
            }
        }

        private CmdConsolePrinter() { }

        public void PrintToConsole(int row, int col, string str)
        {
        }
    }
}
