// Stand-in for the phone: boots the app on the stand-in runtime and reads the user's gestures, one a
// line, from standard input. Given a port, it also runs the stand-in servers there.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IDisposable services = null;
            if (args.Length > 0)
                services = Services.Servers.Start(int.Parse(args[0]));

            Gestures gestures = new Gestures(Console.Out);
            gestures.Boot();
            string line;
            while ((line = Console.ReadLine()) != null && gestures.Run(line))
            {
            }
            gestures.Close();

            if (services != null)
                services.Dispose();
            return 0;
        }
    }
}
