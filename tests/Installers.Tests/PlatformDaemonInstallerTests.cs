/*
 * Runs the built PlatformDaemonInstaller with a supervisor folder and checks that success leaves
 * the service status Running, and that each failure exits with the code quoted in its error
 * message.
 */
using System.IO;
using Xunit;

namespace Installers.Tests
{
    public class PlatformDaemonInstallerTests
    {
        [Fact]
        public void InstallsThePlatformDaemon()
        {
            var installer = new Installer();
            installer.Copy("plat.exe", @"niagara\bin\plat.exe");

            var (exitCode, output) = installer.Run("PlatformDaemonInstaller", @"niagara\");

            Assert.Equal(0, exitCode);
            Assert.Contains("Calling the Niagara platform service...Done.", output);
            Assert.Equal("Running", File.ReadAllText(Path.Combine(installer.Scm, "Niagara", "status")).Trim());
        }

        [Fact]
        public void ErrorsExitWithTheirCodes()
        {
            var installer = new Installer();
            var (exitCode, output) = installer.Run("PlatformDaemonInstaller");
            Assert.Equal(160, exitCode);
            Assert.Contains("Usage: PlatformDaemonInstaller <path to supervisor>", output);

            (exitCode, output) = installer.Run("PlatformDaemonInstaller", "niagara");
            Assert.Equal(2, exitCode);
            Assert.Contains(@"Error #2: Cannot access niagara\bin\plat.exe", output);

            // A script that exits 5 shows the installer passing the executable's failure code on
            // as its own.
            installer.Script(@"niagara\bin\plat.exe", 5);
            (exitCode, output) = installer.Run("PlatformDaemonInstaller", "niagara");
            Assert.Equal(5, exitCode);
            Assert.Contains("Error #5: Cannot install platform service.", output);
        }
    }
}
