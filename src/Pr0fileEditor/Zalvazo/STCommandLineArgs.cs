/*
 * Splits the process command line into a file path and leftover arguments once, before either
 * property is first read.
 */
using System;
using System.Collections.Generic;

namespace Zalvazo
{
    // "-f <path>" names the file; every other argument is unknown.
    public static class STCommandLineArgs
    {
        static STCommandLineArgs()
        {
            UnknwonArguments = new List<string>();
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 holds the program's own path, so it is skipped.
            for (int i = 1; i < args.Length; ++i)
            {
                // A trailing "-f" with no value is kept as unknown. If "-f" repeats, the last path
                // wins.
                if (args[i] == "-f" && i + 1 < args.Length)
                {
                    // Pre-incrementing consumes the path, so it is not also listed as unknown.
                    FileName = args[++i];
                }
                else
                {
                    UnknwonArguments.Add(args[i]);
                }
            }
        }

        public static string FileName { get; private set; }

        public static List<string> UnknwonArguments { get; private set; }
    }
}
