// Stands in for the Android device, written for this project: the console start. It launches the app, then reads one
// input per line from standard input and prints the screen after each (see Device.Help for the inputs).
using System;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            using var host = new Host(args.Length > 0 ? args[0] : null);
            Console.WriteLine(Device.Help + "\n(a connection to the server replacement: host 127.0.0.1:5080)");
            Console.Write(host.Start());
            string line;
            while (!host.Exited && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                Console.Write(host.Send(line));
            }
            return 0;
        }
    }
}
