/*
 * Runs user-defined external command lines against audio files. A command containing %f takes one
 * file's full path, while %a takes every path joined by single spaces, and the two static checks
 * tell callers which Execute overload fits. Both overloads end in Start, which splits the program
 * from its arguments and launches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SolbeZo.Model;

namespace SolbeZo.Core {
    public class ExternalCommandManager {
        public static bool IsAppliedToSingleFile(string command) {
            return command.Contains("%f");
        }

        public static bool IsAppliedToAllFiles(string command) {
            return command.Contains("%a");
        }

        public void Execute(string command, AudioFile file) {
            Start(command.Replace("%f", file.Info.FullName));
        }

        public void Execute(string command, IList<AudioFile> files) {
            // Aggregate needs at least one file in the list.
            Start(command.Replace("%a", files.Select(f => f.Info.FullName).Aggregate((f1, f2) => f1 + " " + f2)));
        }

        /// <summary>
        /// Starts the program named first in the command line, which may stand in double quotes, with the rest as its arguments.
        /// </summary>
        private static void Start(string commandLine) {
            commandLine = commandLine.Trim();
            // With `"C:\My Tools\x.exe" /a`, end is the closing quote, so the program is C:\My
            // Tools\x.exe and the arguments are /a. With `notepad a.mp3`, end is the first space.
            // With no quote or space, the whole line is the program.
            int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
            if (end < 0) {
                end = commandLine.Length;
            }
            string program = commandLine.Substring(0, end).Trim('"');
            string arguments = end < commandLine.Length ? commandLine.Substring(end + 1).Trim() : string.Empty;
            Process.Start(program, arguments);
        }

    }
}
