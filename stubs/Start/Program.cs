// Start program of the host stand-in: reads a run script and runs its actions as the host would.
//
// Script: "action ASSEMBLY CLASS" starts a step; each line after it sets a property of that step,
// "Name = value" (string), "Name:int = 5", "Name:bool = true" or "Name:list = a; b; c".
// Blank lines and lines starting with # are skipped. %NAME% expands to a variable that an earlier
// step set or to an environment variable. Every step runs, in order; the exit code is
// 0 only when every step succeeded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RentaRel.CustomActionApi;

namespace RentaRel.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RentaRel.Start.exe RUN_SCRIPT");
                return 2;
            }

            var session = new HostSession(Console.Out);
            // As in the host, environment variables can be expanded like variables.
            foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
                session.Variables[(string)variable.Key] = variable.Value;
            var steps = new List<Tuple<string, string, PropertyStore>>();
            foreach (var raw in File.ReadAllLines(args[0]))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("action "))
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    steps.Add(Tuple.Create(words[1], words[2], new PropertyStore()));
                    continue;
                }

                steps.Last().Item3.SetFromText(line);
            }

            var failed = 0;
            foreach (var step in steps)
            {
                if (!session.RunStep(HostSession.CreateAction(step.Item1, step.Item2), step.Item3))
                    failed++;
            }
            Console.WriteLine("{0} of {1} steps succeeded", steps.Count - failed, steps.Count);
            return failed == 0 ? 0 : 1;
        }
    }
}
