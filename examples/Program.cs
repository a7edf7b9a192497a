/*
 * Runs the example named by the first command-line argument, using a name-to-method table. With no
 * argument or an unknown name it prints usage and returns 1.
 */
using System;
using System.Collections.Generic;

namespace Examples
{
    /// <summary>
    /// Short examples of the libraries, one per name: dotnet run --project examples -- &lt;name&gt;
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, Action> Examples = new Dictionary<string, Action>
        {
            { "instrument", InstrumentExample.Run },
            { "abet", AbetExample.Run },
            { "session", SessionSettingsExample.Run },
        };

        public static int Main(string[] args)
        {
            // The name lookup is case-sensitive and extra arguments are ignored. 0 is returned
            // only after the example returns without throwing.
            if (args.Length == 0 || !Examples.TryGetValue(args[0], out var run))
            {
                Console.WriteLine("usage: dotnet run --project examples -- <" + string.Join("|", Examples.Keys) + ">");
                return 1;
            }
            run();
            return 0;
        }
    }
}
