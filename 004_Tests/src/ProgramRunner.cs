using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the built StaraCalc program as a process, as a user does, since Main ends with
    /// Environment.Exit.
    /// </summary>
    internal static class ProgramRunner
    {
        /// <summary>
        /// The program as built beside the tests.
        /// </summary>
        public static string Program => Path.Combine(AppContext.BaseDirectory, "StaraCalc");

        /// <summary>
        /// Run a program in a folder and return its exit code and what it printed.
        /// </summary>
        public static (int ExitCode, string Output) Run(string program, string folder, params string[] args)
        {
            return RunUnderCulture(null, program, folder, args);
        }

        /// <summary>
        /// Run a program as Run does, under the given culture (LC_ALL) where one is given.
        /// </summary>
        public static (int ExitCode, string Output) RunUnderCulture(string culture, string program, string folder, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(program)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = folder
            };
            if (culture != null)
            {
                info.Environment["LC_ALL"] = culture;
            }
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }

    /// <summary>
    /// A temporary folder for the files a test writes; it is deleted afterwards.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; }

        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "staracalc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Write a file into the folder and return its full path.
        /// </summary>
        public string Write(string name, string text)
        {
            string file = System.IO.Path.Combine(Path, name);
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
