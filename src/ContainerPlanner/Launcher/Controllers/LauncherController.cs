/*
 * Decides whether the launcher executable itself is outdated by comparing its file product version
 * with the version string the server reports. The answer is computed once, on the first
 * NeedLauncherUpdate call, and then reused, so RequireAdminRights and the later update check share
 * a single server query.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ContainerPlanner.Launcher.Controllers
{
    public class LauncherController
    {
        ApplicationController application;
        /// <summary>
        /// Product version of the running launcher, read from the version info of its own file.
        /// </summary>
        string version;
        bool needLauncherUpdate;
        bool checkedForUpdate;

        public LauncherController(ApplicationController application)
        {
            this.application = application;
            this.version = GetCurrentVersion();
        }

        private string GetCurrentVersion()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return version.ProductVersion;
        }

        /// <summary>
        /// When the server is not connected, no update is reported.
        /// </summary>
        private bool ServerHasDifferentVersion()
        {
            if (!application.Server.Connected)
            {
                return false;
            }

            var serverVersion = GetTargetVersion();
            return !IsCurrentVersion(serverVersion);
        }

        /// <summary>
        /// An invalid server answer counts as current, so an empty or malformed response never
        /// triggers a launcher download.
        /// </summary>
        private bool IsCurrentVersion(string targetVersion)
        {
            if (!IsValidVersion(targetVersion))
            {
                return true;
            }

            return targetVersion == version;
        }

        private bool IsValidVersion(string targetVersion)
        {
            if (string.IsNullOrEmpty(targetVersion))
            {
                return false;
            }

            var segments = targetVersion.Split('.');
            if (segments.Length != 4)
            {
                return false;
            }

            return true;
        }

        private string GetTargetVersion()
        {
            using (application.ProgressContext.Create($"Controleren voor updates", 1))
            {
                return application.Server.GetLauncherVersion();
            }
        }

        public bool RequireAdminRights()
        {
            return NeedLauncherUpdate();
        }

        public bool NeedLauncherUpdate()
        {
            if (!this.checkedForUpdate)
            {
                this.needLauncherUpdate = ServerHasDifferentVersion();
                this.checkedForUpdate = true;
            }

            return this.needLauncherUpdate;
        }
    }
}
