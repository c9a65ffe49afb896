// Stand-in servers' command line: serves Servers on 127.0.0.1 at the port given as the first argument until killed or Ctrl+C.
using System;
using System.Threading;

namespace Services
{
    static class Program
    {
        static void Main(string[] args)
        {
            Servers.Start(int.Parse(args[0]));
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
