using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The start: builds the mission, lets the game run to its first decision, then reads commands, one a line, from
    /// the file given as argument or from the standard input, and prints what the game logs and the state it reaches.
    /// The options (--next-room, --objective TYPE...) choose the mission (MissionBuilder).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.SetOut(new ConsoleLog(Console.Out));
            Console.SetError(new ConsoleLog(Console.Error));
            // An option that takes a value (--objective TYPE) keeps the word after it.
            bool IsOption(int i) => args[i].StartsWith("--") || i > 0 && Array.IndexOf(MissionBuilder.ValueOptions, args[i - 1]) >= 0;
            var options = args.Where((a, i) => IsOption(i)).ToArray();
            args = args.Where((a, i) => !IsOption(i)).ToArray();
            var builder = new MissionBuilder(options);
            var mission = builder.Build();
            if (Environment.GetEnvironmentVariable("HOST_DEFAULTS") != null)
            {
                foreach (var made in builder.DefaultAssetsMade)
                {
                    Console.WriteLine("default asset: " + made);
                }
            }

            var driver = new ConsoleDriver(mission, Console.Out);
            driver.Settle();
            Console.Write(driver.Report());

            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var echo = args.Length > 0 || Console.IsInputRedirected;
            if (!echo)
            {
                Console.WriteLine("Type 'help' for the commands.");
            }

            while (!driver.Quit)
            {
                if (!echo)
                {
                    Console.Write("> ");
                }

                var line = input.ReadLine();
                if (line == null)
                {
                    break;
                }

                if (echo && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                }

                driver.Execute(line);
            }

            return 0;
        }
    }
}
