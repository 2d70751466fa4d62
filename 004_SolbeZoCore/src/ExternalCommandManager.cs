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
            Process.Start(command.Replace("%f", file.Info.FullName));
        }

        public void Execute(string command, IList<AudioFile> files) {
            Process.Start(command.Replace("%a", files.Select(f => f.Info.FullName).Aggregate((f1, f2) => f1 + " " + f2)));
        }

    }
}
