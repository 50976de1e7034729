using System;
using UnityEngine;

namespace BraraVan.Host
{
    /// <summary>
    /// Starts the game on the title menu and plays one typed command a line, printing the screen
    /// after each; it ends at the end of input or when the game quits.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int seed = Environment.TickCount;
            int at = Array.IndexOf(args, "--seed");
            if (at >= 0 && at + 1 < args.Length)
                seed = int.Parse(args[at + 1]);

            Driver.Start(seed);
            Console.WriteLine(Driver.Screen());
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                if (!Driver.Play(line))
                {
                    Console.WriteLine("Commands: w a s d space tab i esc, click X Y, hover X Y, look DX DY, sleep S");
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(Driver.Screen());
            }
        }
    }
}
