/*
 * Installs the platform daemon by running bin\plat.exe with the argument "installdaemon", under
 * the supervisor path given as the only argument. It checks the argument count and the
 * executable's existence, then runs the tool hidden and waits for it. A nonzero tool exit code
 * becomes this program's exit code, and every failure waits for Enter before exiting.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PlatformDaemonInstaller
{
  class Program
  {
    static void Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.WriteLine("Usage: PlatformDaemonInstaller <path to supervisor>");
        // exitOnError ends the process, so args[0] is read only when there is exactly one
        // argument.
        exitOnError(160);
      }

      string installPath = args[0];
      // Only one trailing backslash is removed before "\bin\plat.exe" is appended.
      if (installPath.EndsWith("\\")) installPath = installPath.Substring(0, installPath.Length - 1);  // trim trailing backslash


      // first ensure platform daemon exists
      string platPath = installPath + "\\bin\\plat.exe";
      if (!File.Exists(platPath))
      {
        Console.WriteLine("Error #2: Cannot access " + platPath);
        exitOnError(2);
      }

      Console.Write("Calling the Niagara platform service...");

      // invoke the platform service
      using (Process proc = new Process())
      {
        proc.StartInfo.FileName = platPath;
        proc.StartInfo.Arguments = "installdaemon";
        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        proc.StartInfo.CreateNoWindow = true;
        proc.Start();
        proc.WaitForExit();

        if (proc.ExitCode != 0)
        {
          Console.WriteLine("Failed.");
          Console.WriteLine("Error #" + proc.ExitCode + ": Cannot install platform service.");
          exitOnError(proc.ExitCode);
        }
        else
        {
          Console.WriteLine("Done.");
        }
      }
      
    }

    static void exitOnError(int exitCode)
    {
      Console.WriteLine("Press Enter to continue.");
      // Blocks until a line is entered, so the message can be read before the process ends.
      Console.ReadLine();
      System.Environment.Exit(exitCode);
    }
  }
}
