/*
 * Drives the launcher's startup. It builds one controller per concern, and each keeps a
 * back-reference to this object so it can reach the shared server connection, license key and
 * progress context. Launch first makes sure a license key exists. Only when the server answered
 * its connection probe does it run the update checks, in a fixed order. Finally it starts the
 * client program, unless this process is the elevated instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.IO.Compression;

namespace ContainerPlanner.Launcher.Controllers
{
    public class ApplicationController
    {
        /// <summary>
        /// Command-line arguments, kept so that Reload can pass them to each new UACController.
        /// </summary>
        string[] args;

        public LicenseController License { get; set; }
        public ServerController Server { get; set; }
        public UACController UAC { get; set; }
        public VersionController Version { get; set; }
        public LauncherController Launcher { get; set; }
        public ProgressContext ProgressContext { get; set; }
        public CascoController CascoController { get; set; }
        public TranslationController TranslationController { get; set; }

        public string ServerAddress => Properties.Settings.Default.Server;

        public ApplicationController(string[] args)
        {
            this.args = args;
            // The progress context must exist before Reload runs, because ServerController's
            // constructor opens a progress step while it probes the connection.
            this.ProgressContext = new ProgressContext();
            AutomaticProgressWindow.Start(this.ProgressContext);
            Reload();
        }

        /// <summary>
        /// Rebuilds every controller and reruns the server connection probe. Server is assigned
        /// first, so any later controller that reaches application.Server, now or during Launch,
        /// sees the new connection.
        /// </summary>
        internal void Reload()
        {
            Server = new ServerController(this);
            License = new LicenseController(this);
            UAC = new UACController(args);
            Version = new VersionController(this);
            Launcher = new LauncherController(this);
            CascoController = new CascoController(this);
            TranslationController = new TranslationController(this);
        }

        /// <summary>
        /// The order of the checks matters. CheckLauncher may exit the process before anything else
        /// is touched. LocalDB is installed before the database is fetched. CheckCascos runs before
        /// CheckLicenseData because a new casco file removes the license data, which is then
        /// downloaded again. When the server is not connected, all update checks are skipped and
        /// the installed files are used as they are.
        /// </summary>
        public void Launch()
        {
            CheckLicenseKey();

            if (Server.Connected)
            {
                CheckLauncher();
                CheckLocalDbInstall();
                CheckApplication();
                CheckDatabase();
                CheckTranslations();
                CheckCascos();
                CheckLicenseData();
            }

            // An administrator instance started with the elevated argument performs the checks but
            // does not start the client program itself.
            if (!UAC.IsElevated())
            {
                LaunchApplication();
            }
        }

        private void LaunchApplication()
        {
            // The paths in Paths are relative, so here they are resolved against the current
            // directory.
            string currentDir = Directory.GetCurrentDirectory();
            var process = Process.Start(new ProcessStartInfo(Path.Combine(currentDir, Paths.ProgramFilePath))
            {
                WorkingDirectory = Path.Combine(currentDir, Paths.ProgramPath),
                WindowStyle = ProcessWindowStyle.Normal
            });
        }

        private void CheckApplication()
        {
            if (Version.NeedProgramUpdate())
            {
                // Wait blocks until the download and extraction are done; an error surfaces
                // wrapped in an AggregateException.
                Server.DownloadVersion(License.LicenseKey).Wait();
            }
        }

        private void CheckLauncher()
        {
            if (Launcher.NeedLauncherUpdate())
            {
                Server.DownloadLauncher().Wait();
                // The launcher executable has just been replaced on disk, so the process exits
                // with the restart code instead of continuing to run the old code.
                Environment.Exit(ExitCodes.RestartLauncher);
            }
        }

        private void CheckTranslations()
        {
            if (TranslationController.NeedUpdate())
            {
                TranslationController.Install().Wait();
            }
        }

        private void CheckCascos()
        {
            // No need-check is made here, because Install returns early when the server signature
            // is empty or matches the installed one.
            CascoController.Install(License.LicenseKey).Wait();
        }

        private void CheckLocalDbInstall()
        {
            var installer = new LocalDBInstaller(this);
            if (!installer.CheckIfInstalled())
            {
                installer.Install().Wait();
            }
        }

        /// <summary>
        /// With no stored key, the user is asked to activate one; if that fails, startup aborts
        /// with an exception.
        /// </summary>
        private void CheckLicenseKey()
        {
            if (string.IsNullOrEmpty(License.LicenseKey))
            {
                if (!License.ActivateLicenseKey())
                {
                    throw new Exception("Kan niet starten zonder licentie sleutel");
                }
            }
        }

        private void CheckLicenseData()
        {
            if (!License.HaveLicenseData)
            {
                License.DownloadLicenseData().Wait();
            }
        }

        private void CheckDatabase()
        {
            if (!Version.NeedDatabaseDownload())
            {
                return;
            }

            try
            {
                Server.DownloadDatabase(License.LicenseKey).Wait();
            }
            catch (Exception ex)
            {
                // Wait wraps the download's exception in an AggregateException, so the real cause
                // is its inner exception. For an HttpRequestException, the network error text sits
                // one level deeper still.
                var iex = ex.InnerException;
                if (iex is HttpRequestException)
                {
                    throw new Exception($"Fout bij ophalen database:\r\n{iex.InnerException.Message}\r\n\r\nControleer uw internet verbinding en probeer het nogmaals.");
                }
                else
                {
                    throw new Exception($"Fout bij ophalen database\r\n\r\n{iex.Message}");
                }
            }
        }

        /// <summary>
        /// True if any controller reports pending work that needs administrator rights; an empty
        /// license key counts as needing them for cascos. Evaluation stops at the first true.
        /// Several of these checks cache their server answers, which Launch then reuses.
        /// </summary>
        internal bool RequireAdminRights()
        {
            return Version.RequireAdminRights() ||
                 License.RequireAdminRights() ||
                 Launcher.RequireAdminRights() ||
                 CascoController.RequireAdminRights(License.LicenseKey) ||
                 TranslationController.RequireAdminRights();
        }
    }
}
