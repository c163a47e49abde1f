using System;
using System.Threading;

namespace FinsPlc
{
    /// <summary>
    /// Runs the FINS/TCP stand-in for the Omron PLC on 127.0.0.1 until killed.
    /// Usage: FinsPlc.exe [port]  (default 9600).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9600;
            new FinsPlcServer(port).Start();
            Console.WriteLine("FINS PLC stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
