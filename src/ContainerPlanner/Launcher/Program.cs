/*
 * Starts the launcher. When the process is not elevated but needs admin rights, it first calls
 * RestartElevated and acts on the exit code that returns, then launches. Any failure ends in an
 * error box and ExitCodes.Error.
 */
using System;
using System.Windows.Forms;
using ContainerPlanner.Launcher.Controllers;

namespace ContainerPlanner.Launcher
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();

            try
            {
                var application = new ApplicationController(args);

                if (!application.UAC.IsElevated() && application.RequireAdminRights())
                {
                    var exitCode = application.UAC.RestartElevated();
                    if (exitCode == ExitCodes.RestartLauncher)
                    {
                        return application.UAC.Restart();
                    }

                    if (exitCode != ExitCodes.Ok)
                    {
                        return exitCode;
                    }

                    application.Reload();
                }

                application.Launch();
                return ExitCodes.Ok;
            }
            catch (Exception ex)
            {
                // Unwraps the exception from a waited task so the box shows the cause rather than
                // the AggregateException wrapper; only the first inner exception is used.
                var error = (ex as AggregateException)?.InnerException ?? ex;
                MessageBox.Show(error.Message, "Fout bij starten ContainerPlanner", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ExitCodes.Error;
            }
        }
    }
}
