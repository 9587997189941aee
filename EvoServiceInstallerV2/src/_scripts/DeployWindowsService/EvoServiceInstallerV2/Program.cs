/*
 * Installs a Windows service that runs a Java server through the runner executable found under the
 * given home folder. Main checks both command-line paths, then has StopAndDeleteService remove any
 * services under the two fixed names, and only after that registers the new service by running the
 * runner with an install argument. It then starts the service with sc.exe and prints its status.
 * ServiceExists backs the removal wait loop and the start check, and every failure goes through
 * ExitOnError, which waits for Enter and then ends the process with a code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using System.IO;

namespace EvoServiceInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            // Exactly two arguments are needed; any other count prints the usage text and exits,
            // because ExitOnError never returns.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: EvoServiceInstaller <Zalbezo Evo Home> <path to supervisor or java home>");
                ExitOnError(160);
            }

            //Take in command line arguments
            string ZALBEZO_EVO_HOME = args[0];
            // Later turned into the path of jvm.dll under jre\bin\server, so this must be a folder
            // that contains a jre subfolder.
            string JAVA_HOME = args[1];

            string zalbezoServiceName = "Zalbezo Experience";
            string evoServiceName = "Evo Server";

            //Trim ending "\" from ZALBEZO_EVO_HOME
            if (ZALBEZO_EVO_HOME.EndsWith(@"\"))
            {
                // Only one trailing backslash is removed, e.g. "C:\Evo\" becomes "C:\Evo", so
                // appending "\bin\..." gives a single separator.
                ZALBEZO_EVO_HOME = ZALBEZO_EVO_HOME.Substring(0, ZALBEZO_EVO_HOME.Length - 1);
            }

            string serviceRunnerPath = ZALBEZO_EVO_HOME + @"\bin\zalbezo-evo-service.exe";
            if(!File.Exists(serviceRunnerPath))
            {
                Console.WriteLine("Error #2: Cannot access " + serviceRunnerPath);
                ExitOnError(2);
            }
            
            if (JAVA_HOME.EndsWith(@"\"))
            {
                JAVA_HOME = JAVA_HOME.Substring(0, JAVA_HOME.Length - 1);
            }
            // JAVA_HOME now holds the full DLL path, e.g. "C:\Java" becomes
            // "C:\Java\jre\bin\server\jvm.dll"; this value is passed later as --Jvm.
            JAVA_HOME += @"\jre\bin\server\jvm.dll";
            if (!File.Exists(JAVA_HOME))
            {
                Console.WriteLine("Error #2: Cannot access " + JAVA_HOME);
                ExitOnError(2);
            }

            //Stop and delete old services if they exist
            StopAndDeleteService(zalbezoServiceName);
            
            // Both names are cleared before the install step below, which registers the Evo name
            // afresh.
            StopAndDeleteService(evoServiceName);

            //Create Evo Service
            Console.Write("Creating the " + evoServiceName + " service.......");
            using (Process pTomcatInstaller = new Process())
            {
                pTomcatInstaller.StartInfo.FileName = serviceRunnerPath;
                // The first token is quoted because the name contains a space. The service loads
                // the JVM in-process and starts and stops through the Bootstrap class with "start"
                // and "stop". The JvmOptions entries sit in one quoted value separated by
                // semicolons, and the classpath lists two jars the same way.
                pTomcatInstaller.StartInfo.Arguments = "\"//IS//" + evoServiceName + "\"" +
                    " --Startup=auto" +
                    " --DisplayName=\"" + evoServiceName + "\"" + 
                    " --Description=\"Evo server for Zalbezo products\"" +
                    " --Install=\"" + ZALBEZO_EVO_HOME + @"\bin\zalbezo-evo-service.exe" + "\"" +
                    " --Jvm=\"" + JAVA_HOME + "\"" +
                    " --StartMode=jvm" +
                    " --StopMode=jvm" +
                    " --StartClass=org.apache.catalina.startup.Bootstrap" +
                    " --StartParams=start" +
                    " --StopClass=org.apache.catalina.startup.Bootstrap" +
                    " --StopParams=stop" +

                    " --JvmOptions=\"-Dcatalina.base=" + ZALBEZO_EVO_HOME +
                    ";-Dcatalina.home=" + ZALBEZO_EVO_HOME +
                    ";-Djava.endorsed.dirs=" + ZALBEZO_EVO_HOME + @"\endorsed" +
                    ";-Djava.io.tmpdir=" + ZALBEZO_EVO_HOME + @"\temp" +
                    ";-Djava.util.logging.manager=org.apache.juli.ClassLoaderLogManager" +
                    ";-Djava.util.logging.config.file=" + ZALBEZO_EVO_HOME + @"\conf\logging.properties" +
                    ";-Djava.security.auth.login.config=" + ZALBEZO_EVO_HOME + @"\conf\environetLogin.config" +
                    "\"" +

                    " --Classpath=\"" + ZALBEZO_EVO_HOME + @"\bin\tomcat-juli.jar" +
                    ";" + ZALBEZO_EVO_HOME + @"\bin\bootstrap.jar" +
                    "\"";
                pTomcatInstaller.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pTomcatInstaller.StartInfo.CreateNoWindow = true;
                // WaitForExit blocks until the installer ends, so ExitCode is valid. A nonzero
                // code becomes this program's own exit code.
                pTomcatInstaller.Start();
                pTomcatInstaller.WaitForExit();
                if (pTomcatInstaller.ExitCode != 0)
                {
                    Console.WriteLine("Failed.");
                    Console.WriteLine("Error #" + pTomcatInstaller.ExitCode + ": Cannot create service '" + evoServiceName + "'.");
                    ExitOnError(pTomcatInstaller.ExitCode);
                }
                else
                {
                    Console.WriteLine("Done.");
                }
            }

            //Start service
            if (ServiceExists(evoServiceName))
            {
                // The start is tried only if the service now shows up in the service list.
                // Otherwise the start is skipped and the status is read below.
                Console.Write("Starting the " + evoServiceName + " service.......");
                using (Process pSStarter = new Process()){
                    pSStarter.StartInfo.FileName = "sc.exe";
                    pSStarter.StartInfo.Arguments = "start " + "\"" + evoServiceName + "\"";
                    pSStarter.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pSStarter.StartInfo.CreateNoWindow = true;
                    pSStarter.Start();
                    pSStarter.WaitForExit();
                    if (pSStarter.ExitCode != 0)
                    {
                        Console.WriteLine("Failed.");
                        Console.WriteLine("Error #" + pSStarter.ExitCode + ": Cannot start service '" + evoServiceName + "'.");
                        ExitOnError(pSStarter.ExitCode);
                    }
                }
            }

            //Print out status of service
            ServiceController serviceController = new ServiceController(evoServiceName);
            // This reads the status at this moment. Because sc start can return before the service
            // finishes starting, the printed status can be StartPending rather than Running.
            Console.WriteLine(evoServiceName + " service is currently {0}.", serviceController.Status);
        }

        //Determine if a service exists.
        private static bool ServiceExists(String serviceName)
        {
            // Compares the key name (ServiceName) using case-sensitive string equality, so "evo
            // server" would not match "Evo Server".
            ServiceController[] services = ServiceController.GetServices();
            return services.Any(serviceController => serviceController.ServiceName.Equals(serviceName));
        }

        private static void StopAndDeleteService(string serviceName)
        {
            if (ServiceExists(serviceName))
            {
                ServiceController sc = new ServiceController(serviceName);
                Console.WriteLine(serviceName + " service is currently {0}.", sc.Status);

                //Stop service
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped) && (!sc.Status.Equals(ServiceControllerStatus.StopPending)))
                {
                    Console.Write("Stopping the " + serviceName + " service.......");
                    sc.Stop();
                    // WaitForStatus has no timeout here, so this blocks until the service reports
                    // Stopped.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    Console.WriteLine("Done.");
                }

                //Delete service
                Console.Write("Deleting the " + serviceName + " service.......");
                using (Process pSDeleter = new Process())
                {
                    pSDeleter.StartInfo.FileName = "sc.exe";
                    // sc delete can leave the service listed until it is fully removed, which is
                    // why the loop below polls before returning.
                    pSDeleter.StartInfo.Arguments = "delete " + "\"" + serviceName + "\"";
                    pSDeleter.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pSDeleter.StartInfo.CreateNoWindow = true;
                    pSDeleter.Start();
                    pSDeleter.WaitForExit();
                    if (pSDeleter.ExitCode != 0)
                    {
                        Console.WriteLine("Failed.");
                        Console.WriteLine("Error #" + pSDeleter.ExitCode + ": Cannot delete service '" + serviceName + "'.");
                        ExitOnError(pSDeleter.ExitCode);
                    }
                }
                //Wait for the service to be removed
                int count = 0;
                // Checks once a second, up to 60 times, which is roughly one minute.
                int max_wait = 60;
                while (ServiceExists(serviceName) && count < max_wait)
                {
                    Thread.Sleep(1000);
                    count++;
                }
                // The count reaches max_wait only after all 60 sleeps, and then the delete is
                // reported as timed out with code 258.
                if (count >= max_wait)
                {
                    Console.WriteLine("Failed.");
                    Console.WriteLine("Error #258: Service delete timed out for '" + serviceName + "'.");
                    ExitOnError(258);
                }
                Console.WriteLine("Done.");
            }
            else
            {
                Console.WriteLine(serviceName + " service does not exist.");
            }
        }

        /// <summary>
        /// Waits for Enter so the message stays visible, then ends the process with the given code.
        /// Because Environment.Exit does not return, callers need no else branch after calling
        /// this.
        /// </summary>
        private static void ExitOnError(int exitCode)
        {
            Console.WriteLine("Press Enter to continue.");
            Console.ReadLine();
            Environment.Exit(exitCode);
        }
    }
}
