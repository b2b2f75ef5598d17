// Stands in for the game's PHP web server (and Photon Chat's service under /chat): starts it on 127.0.0.1 at the port given (argv[0]),
// optionally with the data folder (argv[1]).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 1 ? args[1] : null);
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Game server stand-in listening on " + server.Url + " (data: " + server.DataFolder + "; chat service: " + server.Url + "/chat)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
