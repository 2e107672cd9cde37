/*
 * Tracks the installed program version and database location, which are stored as two lines in the
 * version file, and decides whether a database download or a program update is needed. The
 * constructor loads the file. NeedProgramUpdate asks the server once and caches the answer, and it
 * may show a dialog asking the user to update. SetVersion and SetDbLocation rewrite the whole
 * file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ContainerPlanner.Launcher.Dialogs;

namespace ContainerPlanner.Launcher.Controllers
{
    public class VersionController
    {
        private ApplicationController application;
        /// <summary>
        /// Cache for NeedProgramUpdate, so the server check and any update dialog happen at most
        /// once per instance.
        /// </summary>
        private bool checkedForUpdate;
        private bool updateRequired;
        public string DbLocation { get; private set; }
        public string Version { get; private set; }

        public VersionController(ApplicationController application)
        {
            this.application = application;
            LoadVersionInfo();
        }

        private bool ServerHasDifferentVersion(out string targetVersion)
        {
            // While offline no update is reported, even when no local version is known.
            if (!application.Server.Connected)
            {
                targetVersion = null;
                return false;
            }

            targetVersion = GetTargetVersion();
            return !IsCurrentVersion(targetVersion);
        }

        private bool IsUpdateRequired()
        {
            string targetVersion;
            var hasDifferentVersion = ServerHasDifferentVersion(out targetVersion);
            if (hasDifferentVersion)
            {
                // With no local version, or for an administrator, the update goes ahead without
                // asking. Because of short-circuiting, the dialog appears only when both of those
                // are false.
                return NoCurrentVersion || application.UAC.IsAdministrator() || AskToUpdate(targetVersion);
            }
            return false;
        }

        private void LoadVersionInfo()
        {
            string file = Paths.VersionFilePath;
            if (File.Exists(file))
            {
                var lines = File.ReadAllLines(file);
                DbLocation = lines[0];
                Version = lines[1];
                // Each value is cleared when its file is missing (the program file, or
                // "<DbLocation>.cpb"), so it is treated as absent.
                if (!Paths.ProgramFileExists) Version = null;
                if (!File.Exists(DbLocation + ".cpb")) DbLocation = null;
            }
        }

        private bool NoCurrentVersion { get { return String.IsNullOrEmpty(Version); } }

        private bool AskToUpdate(string targetVersion)
        {
            using (var form = new UpdateForm())
            {
                form.Text = String.Format("Versie {0} beschikbaar", targetVersion);
                return form.ShowDialog(Form.ActiveForm) == DialogResult.OK;
            }
        }

        private string GetTargetVersion()
        {
            // The one-step progress scope is disposed as soon as the server call returns or
            // throws.
            using (application.ProgressContext.Create("Controleren voor updates", 1))
                return application.Server.GetTargetVersion(application.License.LicenseKey);
        }

        public bool RequireAdminRights()
        {
            // When the database check is true, short-circuiting skips the server check.
            return NeedDatabaseDownload() || NeedProgramUpdate();
        }

        public bool NeedDatabaseDownload()
        {
            return string.IsNullOrEmpty(DbLocation) || !File.Exists(DbLocation + ".cpb");
        }

        public bool NeedProgramUpdate()
        {
            if (!checkedForUpdate)
            {
                updateRequired = IsUpdateRequired();
                checkedForUpdate = true;
            }
            return updateRequired;
        }

        private bool IsCurrentVersion(string targetVersion)
        {
            bool currentVersion = !NoCurrentVersion;
            bool noTargetVersion = string.IsNullOrEmpty(targetVersion);
            bool latestVersion = string.Equals(Version, targetVersion);
            // Local "1.2" against server "1.2" or an empty target gives true, and against "1.3"
            // gives false. An empty local version always gives false.
            return currentVersion && (noTargetVersion || latestVersion);
        }

        public void SetVersion(string version)
        {
            Version = version;
            Save();
        }
        
        public void SetDbLocation(string location)
        {
            DbLocation = location;
            Save();
        }

        private void Save()
        {
            Paths.CreateMissingPaths();
            if (File.Exists(Paths.VersionFilePath))
                File.Delete(Paths.VersionFilePath);

            // Writes the location first and the version second, the order LoadVersionInfo reads
            // them back.
            File.WriteAllLines(Paths.VersionFilePath, new[]
                { DbLocation, Version });
        }
    }
}
