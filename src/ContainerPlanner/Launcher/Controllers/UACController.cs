/*
 * Tracks whether this process is the elevated instance: it must hold the Administrator role and
 * must also have been started with the elevated argument. Restart starts the launcher again,
 * elevated through the runas verb when asked. It blocks until that child exits and returns the
 * child's exit code.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Linq;

namespace ContainerPlanner.Launcher.Controllers
{
    public class UACController
    {
        bool hasElevatedArg;
        static string elevatedArgument = "elevated";

        public UACController(string[] args)
        {
            // Exact, case-sensitive match against each argument.
            hasElevatedArg = args.Any(a => a == elevatedArgument);
        }

        public bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public bool IsElevated()
        {
            return IsAdministrator() && hasElevatedArg;
        }

        private int Restart(bool elevated)
        {
            var processInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
            if (elevated)
            {
                // The runas verb raises the UAC prompt. The elevated argument marks the child, so
                // that its Launch skips starting the program.
                processInfo.Verb = "runas";
                processInfo.Arguments = elevatedArgument;
            }

            using (var process = Process.Start(processInfo))
            {
                process.WaitForExit();

                return process.ExitCode;
            }
        }

        public int RestartElevated()
        {
            return this.Restart(true);
        }

        public int Restart()
        {
            return this.Restart(false);
        }
    }
}
