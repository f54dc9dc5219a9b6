/*
 * Launches the built terminal as a child process in a given folder, types the lines into it, and
 * returns everything it printed; an update server address can be passed through an environment
 * variable.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SplatyTerminal.Tests
{
    // Runs the terminal as its users do: typed lines on its standard input, ending with exit.
    static class Terminal
    {
        public static string NewFolder()
        {
            // A unique temp folder per run keeps file commands and installed versions apart.
            string dir = Path.Combine(Path.GetTempPath(), "splaty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(params string[] lines)
        {
            return RunIn(NewFolder(), null, lines);
        }

        public static string RunIn(string dir, string updateServer, params string[] lines)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "SplatyTerminal.dll") + "\"");
            info.WorkingDirectory = dir;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            if (updateServer != null) info.Environment["SPLATY_UPDATE_SERVER"] = updateServer;
            using (Process process = Process.Start(info))
            {
                // exit is appended and input closed, so the process meets the end of input.
                process.StandardInput.Write(string.Join("\n", lines) + "\nexit\n");
                process.StandardInput.Close();
                // Output is read concurrently so the child can't block on a full pipe while we
                // wait.
                var output = process.StandardOutput.ReadToEndAsync();
                // After 30 seconds the process is killed and the test fails.
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                    throw new TimeoutException("exit did not end the terminal");
                }
                if (process.ExitCode != 0) throw new Exception("the terminal stopped with " + process.ExitCode + ":\n" + output.Result);
                return output.Result;
            }
        }
    }
}
