/*
 * Runs the built EvoServiceInstallerV2 in a temporary folder and judges it only by exit code,
 * captured output and the service folders left under Scm. One test expects the running service
 * removed and the stopped one left Running with its options; the other expects each failure's exit
 * code to match the number in its message.
 */
using System.IO;
using Xunit;

namespace Installers.Tests
{
    public class EvoServiceInstallerTests
    {
        [Fact]
        public void ReinstallsTheEvoServer()
        {
            var installer = new Installer();
            installer.Copy("zalbezo-evo-service.exe", @"evo\bin\zalbezo-evo-service.exe");
            // On Unix the backslashes are plain characters, so this is one file directly in Dir
            // and no folders need creating.
            File.WriteAllText(Path.Combine(installer.Dir, @"jdk\jre\bin\server\jvm.dll"), "");
            installer.Service("Zalbezo Experience", "Running");
            installer.Service("Evo Server", "Stopped");

            var (exitCode, output) = installer.Run("EvoServiceInstallerV2", @"evo\", @"jdk\");

            Assert.Equal(0, exitCode);
            Assert.False(Directory.Exists(Path.Combine(installer.Scm, "Zalbezo Experience")));
            Assert.Equal("Running", File.ReadAllText(Path.Combine(installer.Scm, "Evo Server", "status")).Trim());
            string[] options = File.ReadAllLines(Path.Combine(installer.Scm, "Evo Server", "args"));
            Assert.Contains(@"--Jvm=jdk\jre\bin\server\jvm.dll", options);
            Assert.Contains(@"--Classpath=evo\bin\tomcat-juli.jar;evo\bin\bootstrap.jar", options);
            Assert.EndsWith("Evo Server service is currently Running.\n", output);
        }

        [Fact]
        public void ErrorsExitWithTheirCodes()
        {
            var installer = new Installer();
            // The executable exists, yet the first run still ends with error 2, so the jvm.dll
            // path is checked before the executable runs.
            installer.Script(@"evo\bin\zalbezo-evo-service.exe", 7);
            var (exitCode, output) = installer.Run("EvoServiceInstallerV2", "evo", "jdk");
            Assert.Equal(2, exitCode);
            Assert.Contains(@"Error #2: Cannot access jdk\jre\bin\server\jvm.dll", output);

            File.WriteAllText(Path.Combine(installer.Dir, @"jdk\jre\bin\server\jvm.dll"), "");
            (exitCode, output) = installer.Run("EvoServiceInstallerV2", "evo", "jdk");
            Assert.Equal(7, exitCode);
            Assert.Contains("Error #7: Cannot create service 'Evo Server'.", output);
        }
    }
}
