/*
 * Stands in for the phone: starts the app on the host platform and reads touches as typed
 * commands from standard input (end of input = quit).
 */
using System;
using System.Threading;

namespace evbeRo.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataDir = "host-data";
            string imagePath = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                {
                    dataDir = args[i + 1];
                }
                else if (args[i] == "--image")
                {
                    imagePath = args[i + 1];
                }
            }
            var host = new Host(dataDir, imagePath);
            host.OnPageChanged = screen => Console.Write(screen);
            host.StartApp();
            Console.WriteLine(Host.Commands);
            Thread.Sleep(1000);
            Console.Write(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string said;
                try
                {
                    said = host.Run(line);
                }
                catch (Exception ex)
                {
                    said = "cannot do that: " + ex.Message;
                }
                if (said != "")
                {
                    Console.WriteLine(said);
                }
                Thread.Sleep(1000);
                Console.Write(host.Screen());
            }
            host.Run("sleep");
        }
    }
}
