/*
 * Wraps all of the launcher's server traffic. The constructor builds the shared Client and probes
 * the server once, which fixes Connected for the lifetime of this instance. The small queries
 * return the server's response text. The download methods fetch bytes and install them: replacing
 * the launcher executable, swapping the program folder through a temp folder and a numbered
 * backup, or writing the database file and recording its location.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;

namespace ContainerPlanner.Launcher.Controllers
{
    public class ServerController 
    {
        ApplicationController application;
        Client client;
        /// <summary>
        /// Set once, in the constructor; a fresh probe needs a new ServerController, which
        /// ApplicationController.Reload provides.
        /// </summary>
        public readonly bool Connected;

        public Client Client
        {
            get
            {
                return this.client;
            }
        }

        public ServerController(ApplicationController application)
        {
            this.application = application;
            this.client = new Client(application.ProgressContext, application.ServerAddress);
            this.Connected = this.CheckConnection();
        }

        /// <summary>
        /// Any exception from the probe counts as offline, and the response content is ignored.
        /// </summary>
        private bool CheckConnection()
        {
            try
            {
                using (application.ProgressContext.Create($"Verbinden met server", 0))
                {
                    this.client.GetResponse("api/launcher/connected");
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool ValidateLicense(string license)
        {
            // Expects the text true or false in any casing; any other answer makes bool.Parse
            // throw a FormatException.
            return bool.Parse(this.client.GetResponse(Urls.ValidateLicense(license)));
        }

        public string GetTargetVersion(string license)
        {
            return this.client.GetResponse(Urls.GetTargetVersion(license));
        }

        public string GetLauncherVersion()
        {
            return this.client.GetResponse("downloads/description/launcher");
        }

        public string GetTranslationsVersion()
        {
            return this.client.GetResponse("downloads/description/?id=translations.lng");
        }

        public string GetCascoSignature(string license)
        {
            return this.client.GetResponse(Urls.GetCascoSignature(license));
        }

        public async Task DownloadLauncher()
        {
            var data = await this.client.DownloadData("downloads/download/launcher", "Downloaden launcher update");

            // A running executable can be renamed but not overwritten, so the current file is
            // moved aside to .bak and the new bytes take its name. An old backup is deleted first
            // because File.Move fails when the target already exists.
            var executable = Application.ExecutablePath;
            var executableBackup = executable + ".bak";

            if (File.Exists(executableBackup))
            {
                File.Delete(executableBackup);
            }

            File.Move(executable, executableBackup);
            File.WriteAllBytes(executable, data);
        }

        public async Task DownloadVersion(string license)
        {
            // The target version is fetched before the download; it appears in the progress text
            // and is stored after a successful swap.
            var targetVersion = this.GetTargetVersion(license);

            var data = await this.client.DownloadData(Urls.DownloadApplication(license), $"Downloaden bestanden voor versie {targetVersion}");

            using (var progress = application.ProgressContext.Create($"Uitpakken bestanden", 1))
            {
                int version = 1;
                string outPath;

                // Picks the first free backup name. For example, if ".\Program backup 1" exists,
                // outPath becomes ".\Program backup 2".
                while (Directory.Exists(outPath = $"{Paths.ProgramPath} backup {version}"))
                {
                    version++;
                }

                var tempPath = $"{Paths.ProgramPath} temp";

                try
                {
                    // Leftovers from an earlier run are removed so that extraction starts in an
                    // empty folder, since ExtractToFile throws on files that already exist.
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }

                    Directory.CreateDirectory(tempPath);

                    var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);

                    using (var entryProgress = application.ProgressContext.Create($"Uitpakken bestanden", archive.Entries.Count))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            entryProgress.Step(entry.FullName);

                            // Entry names can include folders, so each entry's parent directory is
                            // created when missing.
                            var entryFilename = Path.Combine(tempPath, entry.FullName);
                            var entryPath = new FileInfo(entryFilename).Directory;
                            if (!entryPath.Exists)
                            {
                                entryPath.Create();
                            }

                            entry.ExtractToFile(entryFilename);
                        }
                    }

                    // The swap happens in order: the old program moves to the backup, the
                    // extracted tree moves into place, the version is recorded, and then the
                    // backup is deleted. An error after the first move leaves the old program in
                    // the backup folder.
                    if (Directory.Exists(Paths.ProgramPath))
                    {
                        Directory.Move(Paths.ProgramPath, outPath);
                    }

                    Directory.Move(tempPath, Paths.ProgramPath);

                    application.Version.SetVersion(targetVersion);

                    if (Directory.Exists(outPath))
                    {
                        Directory.Delete(outPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // The progress step is closed before the cleanup and rethrow. The temp folder
                    // is then deleted, and any error from that delete is ignored.
                    progress.Dispose();
                    try
                    {
                        Directory.Delete(tempPath, true);
                    }
                    catch
                    {
                    }

                    // Only the original error's message carries over into the new exception.
                    throw new Exception($"Fout bij updaten versie\r\n\r\n{ex.Message}");
                }
            }
        }

        public async Task DownloadDatabase(string license)
        {
            var data = await this.client.DownloadData(Urls.DownloadDatabase(license), "Downloaden database");

            // The database name is CP plus the license key without dashes; for example, key AB-12
            // gives CPAB12. The file gets the .cpb extension, while the recorded location leaves
            // it off.
            var name = $"CP{license.Replace("-", "")}";
            var dbFile = Path.Combine(Paths.CommonDataPath, name);

            File.WriteAllBytes(dbFile + ".cpb", data);

            application.Version.SetDbLocation(dbFile);
        }
    }
}
