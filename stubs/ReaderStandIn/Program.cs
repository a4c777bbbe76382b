// STAND-IN: not the reader's firmware. A small console program that plays the card reader over
// TCP on this machine, so that the SDK and the demo can run with no reader attached. See README.
using System;
using System.Configuration;

namespace ReaderStandIn
{
    static class Program
    {
        /// <summary>Starts the stand-in (in KB mode when the first argument is "kb") and takes typed commands until "quit".</summary>
        static void Main(string[] args)
        {
            bool kb = args.Length > 0 && args[0].Equals("kb", StringComparison.OrdinalIgnoreCase);
            int port = int.Parse(ConfigurationManager.AppSettings["ReaderPort"] ?? "15433");
            Reader reader = new Reader(kb);
            reader.Start(port);
            Console.WriteLine("Reader stand-in (" + (kb ? "KB" : "HID") + " mode) on port " + port + ". Commands: " + string.Join(", ", reader.ConsoleCommands) + ", quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                if (line.Length > 0)
                    Console.WriteLine(reader.Command(line));
            }
            reader.Stop();
        }
    }
}
