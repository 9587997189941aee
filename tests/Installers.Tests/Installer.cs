/*
 * Tests build a fresh folder, seed it with Copy, Script and Service, then call Run, which starts
 * the program under dotnet and returns its exit code and standard output to compare with the files
 * left under Scm.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Installers.Tests
{
    // Runs a built installer as a process in a new temporary folder, with stubs/ first on PATH and SCM_DIR inside that folder.
    class Installer
    {
        /// <summary>
        /// From bin/&lt;configuration&gt;/&lt;framework&gt;/ under tests/Installers.Tests, five
        /// levels up reach the folder holding both tests/ and stubs/.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));

        public readonly string Dir = Directory.CreateTempSubdirectory().FullName;

        public string Scm => Path.Combine(Dir, "scm");

        public void Copy(string stub, string path) => File.Copy(Path.Combine(Stubs, stub), Path.Combine(Dir, path));

        public void Script(string path, int exitCode)
        {
            File.WriteAllText(Path.Combine(Dir, path), "#!/bin/sh\nexit " + exitCode + "\n");
            // Leaves only the user read and execute bits so the child can run the script; this
            // call works only on Unix.
            File.SetUnixFileMode(Path.Combine(Dir, path), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        }

        public void Service(string name, string status)
        {
            Directory.CreateDirectory(Path.Combine(Scm, name));
            File.WriteAllText(Path.Combine(Scm, name, "status"), status + "\n");
        }

        public (int ExitCode, string Output) Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            start.Environment["SCM_DIR"] = Scm;
            start.Environment["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using Process proc = Process.Start(start);
            // Closing input at once means a child that reads standard input sees end of stream
            // instead of waiting.
            proc.StandardInput.Close();
            // Reading to the end before WaitForExit keeps a full output pipe from blocking the
            // child; standard error is not captured.
            string output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            return (proc.ExitCode, output);
        }
    }
}
