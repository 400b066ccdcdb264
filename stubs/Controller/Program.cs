// Stands in for the lighting controller unit, which is not available on this machine:
// the command line that starts the stand-in and keeps it running until stdin closes or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ControllerStub
{
    public static class Program
    {
        private const string Usage =
            "usage: Controller <tcpPort> <configFolder> [--password <controllerPassword>] [--name <name>]\n" +
            "                  [--config-password <fileName>=<password>]... [--beacon-port <udpPort, default 9910, 0 = none>]\n" +
            "stdin: \"scene <area> <scene>\" selects a scene as the controller's own panel would; end of input stops it";

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int tcpPort))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string password = "";
            string name = "Controller";
            int beaconPort = 9910;
            Dictionary<string, string> configPasswords = new Dictionary<string, string>();
            for (int i = 2; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                int equals = value == null ? -1 : value.IndexOf('=');
                if (args[i] == "--password" && value != null)
                {
                    password = value;
                }
                else if (args[i] == "--name" && value != null)
                {
                    name = value;
                }
                else if (args[i] == "--beacon-port" && int.TryParse(value, out beaconPort))
                {
                }
                else if (args[i] == "--config-password" && equals > 0)
                {
                    configPasswords[value.Substring(0, equals)] = value.Substring(equals + 1);
                }
                else
                {
                    Console.Error.WriteLine("bad argument: " + args[i]);
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                i++;
            }

            Controller controller = new Controller(tcpPort, args[1], password, name, configPasswords, beaconPort);
            try
            {
                controller.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            ManualResetEventSlim done = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            Thread stdin = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    // "scene <area> <scene>": the controller's own panel selects a scene
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 3 && words[0] == "scene" && uint.TryParse(words[1], out uint area) && uint.TryParse(words[2], out uint scene))
                    {
                        controller.PanelSelectScene(area, scene);
                    }
                }
                done.Set();
            }) { IsBackground = true };
            stdin.Start();
            done.Wait();
            controller.Stop();
            return 0;
        }
    }
}
